// Stand-in for the container-image resolver: lists the images named by Dockerfile FROM lines, compose and
// Helm `image:` keys (or registry/repository/tag under one) and the images the caller names. Reading the
// packages inside an image needs a registry and a container engine, which these machines lack: no packages.
using System.Text.RegularExpressions;
using Autofac;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.ScaResolver;

namespace ImageResolver;

public interface IImageSourceCodeResolver
{
    Task<ContainerResolutionResult> ExtractImagesAndResolvePackages(SourceCodeScanModel sourceCodeScanModel);
}

public class ImageSourceCodeResolver : IImageSourceCodeResolver
{
    private static readonly Regex Variable = new(@"\$\{(\w+)(?::?-([^}]*))?\}|\$(\w+)");
    private static readonly Regex YamlKey = new(@"^-?\s*(image|registry|repository|tag)\s*:\s*(.*?)\s*(#.*)?$");

    public Task<ContainerResolutionResult> ExtractImagesAndResolvePackages(SourceCodeScanModel model)
    {
        try
        {
            var files = model.InputFilesToScan;
            var env = new Dictionary<string, string>();
            foreach (var line in files.AnalyzedSettingsFiles.SelectMany(File.ReadLines).Select(l => l.Trim()).Where(l => l.Contains('=') && !l.StartsWith('#')))
                env[line[..line.IndexOf('=')].Trim()] = line[(line.IndexOf('=') + 1)..].Trim().Trim('"', '\'');

            var found = files.AnalyzedDockerfiles.SelectMany(f => DockerfileImages(f, env).Select(i => (i, f)))
                .Concat(files.AnalyzeDockerComposeFiles.Concat(files.AnalyzeHelmFiles).SelectMany(f => YamlImages(f).Select(i => (i: Substitute(i, env), f))))
                .Select(x => (x.i, location: Path.GetRelativePath(model.ProjectFolderPath, x.f)))
                .Concat((model.Images ?? Enumerable.Empty<string>()).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => (i: i.Trim(), location: "container images argument")));

            var images = found.GroupBy(x => x.i).Select(g =>
            {
                var (name, tag) = SplitImage(g.Key);
                return new ContainerImage { ImageName = name, ImageTag = tag, ImageLocations = g.Select(x => x.location).Distinct().ToList() };
            }).ToList();
            var resolution = new ContainerResolution { ContainerImages = images };
            return Task.FromResult(new ContainerResolutionResult { IsValid = true, Result = resolution });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(new ContainerResolutionResult { Error = "Container files could not be read: " + ex.Message, Exception = ex });
        }
    }

    private static IEnumerable<string> DockerfileImages(string dockerfile, IReadOnlyDictionary<string, string> env)
    {
        var args = new Dictionary<string, string>(env);
        var stages = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "scratch" };
        foreach (var line in File.ReadLines(dockerfile))
        {
            var parts = line.Split(' ', '\t').Where(p => p.Length > 0).ToArray();
            if (parts.Length < 2) continue;
            if (parts[0].Equals("ARG", StringComparison.OrdinalIgnoreCase) && parts[1].Contains('='))
                args.TryAdd(parts[1][..parts[1].IndexOf('=')], parts[1][(parts[1].IndexOf('=') + 1)..].Trim('"', '\''));
            if (!parts[0].Equals("FROM", StringComparison.OrdinalIgnoreCase)) continue;
            var words = parts.Skip(1).Where(p => !p.StartsWith("--")).ToArray();
            if (words.Length == 0) continue;
            var image = Substitute(words[0], args);
            if (!stages.Contains(image)) yield return image;
            if (words.Length > 2 && words[1].Equals("AS", StringComparison.OrdinalIgnoreCase)) stages.Add(words[2]);
        }
    }

    // `image: name:tag`, or an `image:` block with registry/repository/tag keys; values holding templates are skipped.
    private static IEnumerable<string> YamlImages(string yamlFile)
    {
        var images = new List<string>();
        var blockIndent = -1;
        var block = new Dictionary<string, string>();
        void EndBlock()
        {
            if (block.TryGetValue("repository", out var repository) && !repository.Contains("{{"))
                images.Add((block.TryGetValue("registry", out var registry) ? registry + "/" : "") + repository + (block.TryGetValue("tag", out var tag) ? ":" + tag : ""));
            block.Clear();
            blockIndent = -1;
        }
        foreach (var line in File.ReadLines(yamlFile))
        {
            var text = line.TrimStart();
            if (text.Length == 0 || text.StartsWith('#')) continue;
            var indent = line.Length - text.Length;
            if (blockIndent >= 0 && indent <= blockIndent) EndBlock();
            var match = YamlKey.Match(text);
            if (!match.Success) continue;
            var (key, value) = (match.Groups[1].Value, match.Groups[2].Value.Trim('"', '\''));
            if (key == "image" && value.Length == 0) blockIndent = indent;
            else if (key == "image" && !value.Contains("{{")) images.Add(value);
            else if (key != "image" && blockIndent >= 0 && value.Length > 0) block[key] = value;
        }
        EndBlock();
        return images;
    }

    private static string Substitute(string text, IReadOnlyDictionary<string, string> variables) =>
        Variable.Replace(text, m => variables.TryGetValue(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value, out var value) ? value
            : m.Groups[2].Success ? m.Groups[2].Value : m.Value);

    private static (string Name, string Tag) SplitImage(string image)
    {
        var at = image.IndexOf('@');
        if (at > 0) return (image[..at], image[(at + 1)..]);
        var colon = image.LastIndexOf(':');
        return colon > image.LastIndexOf('/') ? (image[..colon], image[(colon + 1)..]) : (image, "latest");
    }
}

public static class ImageResolverRegistration
{
    // The stand-in never reads image contents, so the package-resolution switch changes nothing here.
    public static ContainerBuilder RegisterImageResolver(this ContainerBuilder builder, bool resolvePackages)
    {
        builder.RegisterType<FilesExtractor>().As<IFilesExtractor>().SingleInstance();
        builder.RegisterType<ImageSourceCodeResolver>().As<IImageSourceCodeResolver>().SingleInstance();
        return builder;
    }
}
