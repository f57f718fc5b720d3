// Stand-in for the container-image resolver's models: what the scan tool passes in and saves as JSON.
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain
{
    public class ContainerResolution
    {
        public List<ContainerImage> ContainerImages { get; set; } = new();
        public List<ContainerPackage> ContainerPackages { get; set; } = new();
    }

    public class ContainerImage
    {
        public string ImageName { get; set; } = "";
        public string ImageTag { get; set; } = "";
        public List<string> ImageLocations { get; set; } = new();
    }

    public class ContainerPackage
    {
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public string ImageName { get; set; } = "";
    }

    public class ContainerResolutionResult
    {
        public bool IsValid { get; init; }
        public ContainerResolution? Result { get; init; }
        public string? Error { get; init; }
        public Exception? Exception { get; init; }
    }
}

namespace ImageResolver.Domain.Models
{
    public class InputFilesToScan
    {
        public IReadOnlyCollection<string> AnalyzedDockerfiles { get; set; } = Array.Empty<string>();
        public IReadOnlyCollection<string> AnalyzedSettingsFiles { get; set; } = Array.Empty<string>();
        public IReadOnlyCollection<string> AnalyzeDockerComposeFiles { get; set; } = Array.Empty<string>();
        public IReadOnlyCollection<string> AnalyzeHelmFiles { get; set; } = Array.Empty<string>();
    }
}

namespace ImageResolver.Domain.ScaResolver
{
    public class SourceCodeScanModel
    {
        public Guid ScanId { get; set; }
        public string? TenantId { get; set; }
        public string ProjectFolderPath { get; set; } = "";
        public InputFilesToScan InputFilesToScan { get; set; } = new();
        public IEnumerable<string>? Images { get; set; }
    }
}
