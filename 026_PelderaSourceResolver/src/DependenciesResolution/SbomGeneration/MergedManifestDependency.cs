/*
 * Holds a dependency's name, version, module type and dev, plugin and test flags, plus relative
 * file paths that the HashSet keeps free of duplicates.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

internal sealed class MergedManifestDependency
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string ResolvingModuleType { get; set; }
    public bool IsDevelopmentDependency { get; set; }
    public bool IsPluginDependency { get; set; }
    public bool IsTestDependency { get; set; }
    public HashSet<string> RelativeFilePaths = new(); 
}
