/*
 * Turns the text of a Podfile.lock into resolved dependency nodes keyed by name. SeparateFileLines
 * picks out the pod lines under "PODS:" and the direct dependency names under "DEPENDENCIES:".
 * ProcessDependencyLines groups each pod with the children listed beneath it, and
 * GetResolvedDependenciesV2 turns these groups into ResolvedDependencyV2 nodes whose child links
 * carry each child's locked version. "Pod/Subspec" names become "Pod:Subspec", and names without a
 * slash are doubled, so "Alamofire" becomes "Alamofire:Alamofire".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.Infrastructure;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.CocoaPods.Parser;

/// <summary>
/// The parameterless constructor leaves Name null, which ProcessDependencyLines reads as "no pod
/// open yet"; Children is a set, so a child listed twice is kept once.
/// </summary>
internal sealed class PodfileLockDependency
{
    public readonly string Name;
    public readonly string Version;
    public readonly bool IsDirect;
    public readonly ICollection<string> Children = new HashSet<string>();

    public PodfileLockDependency()
    {
    }

    public PodfileLockDependency(string name, string version, bool isDirect)
    {
        Name = name;
        Version = version;
        IsDirect = isDirect;
    }
}

public sealed class PodfileLockParser : IPodfileLockParser
{
    private const string DirectDepsFirstLine = "DEPENDENCIES:";
    private const string SpecPodsFirstLine = "SPEC REPOS:";
    private const string PodsFirstLine = "PODS:";
    private readonly IExtendedLogger _logger;
    public PodfileLockParser(IExtendedLogger logger)
    {
        _logger = logger;
    }
    public IDictionary<string, ResolvedDependencyV2> ParsePodfileLock(string fileContent)
    {

        // RemoveEmptyEntries drops blank lines, leaving indentation and section headers as the
        // only structure.
        var (dependenciesLines, directDependenciesLines) = SeparateFileLines(fileContent.Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        var dependencies = ProcessDependencyLines(dependenciesLines, directDependenciesLines);

        return GetResolvedDependenciesV2(dependencies);
    }

    /// <summary>
    /// Header lines must match exactly, with no indentation. Lines after "PODS:" are kept as pod
    /// lines. After "DEPENDENCIES:", each further non-header line is parsed as a direct pod name
    /// instead. The first "SPEC REPOS:" line ends the walk, so later sections are never read.
    /// </summary>
    private static (IEnumerable<string> fileLines, IEnumerable<string> directDeps) SeparateFileLines(string[] fileLines)
    {
        Ensure.NotNullOrEmpty(nameof(fileLines), fileLines);
        
        bool isPodsFirstLine = false;
        bool isDirectDependenciesFirstLine = false;
        bool isSpecPodsFirstLine = false;

        var pods = new List<string>();
        var directPods = new HashSet<string>();
        foreach (var line in fileLines)
        {
            switch (line)
            {
                case PodsFirstLine:
                    isPodsFirstLine = true;
                    continue;
                case DirectDepsFirstLine:
                    isDirectDependenciesFirstLine = true;
                    continue;
                case SpecPodsFirstLine:
                    isSpecPodsFirstLine = true;
                    break;
                default:
                    if (isDirectDependenciesFirstLine)
                    {
                        directPods.Add(ParseDirectPodLine(line));
                        continue;
                    }

                    break;
            }

            if (isSpecPodsFirstLine)
                break;

            if (isPodsFirstLine)
            {
                pods.Add(line);
            }
        }

        return (pods, directPods);
    }

    /// <summary>
    /// A "  - " line opens a pod, and a "    - " line adds a child to the pod last opened with a
    /// trailing colon. A colon line first stores the previously open pod, a line without a colon is
    /// stored at once, and the last open pod is stored after the loop. Example: "  - "Firebase/Core
    /// (8.0.0)":" loses its prefix, quotes and colon, splits into "Firebase/Core" and "(8.0.0)",
    /// and yields name "Firebase:Core" and version "8.0.0".
    /// </summary>
    private static IDictionary<string, PodfileLockDependency> ProcessDependencyLines(IEnumerable<string> allDependenciesLines, IEnumerable<string> allDirectPodsLines)
    {
        var allDependencies = new Dictionary<string, PodfileLockDependency>();
        PodfileLockDependency currentDep = new PodfileLockDependency();
        foreach (string line in allDependenciesLines)
        {
            if (line.StartsWith("  - "))
            {
                // first level dependency
                bool hasChildren = line.EndsWith(":");
                if (!string.IsNullOrEmpty(currentDep.Name) & hasChildren)
                {
                    allDependencies[currentDep.Name] = currentDep;
                }
                var depData = line.Replace("  - ", string.Empty).Replace("\"", string.Empty).TrimEnd(':').Split(" ");
                var name = BuildName(depData[0]);
                // The version is the second space-separated token; a top-level line without one
                // throws here, and the resolver records that as a failed resolution.
                var version = depData[1].TrimStart('(').TrimEnd(')');
                var pod = new PodfileLockDependency(name, version, allDirectPodsLines.Contains(depData[0]));
                if (hasChildren)
                {
                    //read children for this pod
                    currentDep = pod;
                }
                else
                {
                    allDependencies[name] = pod;
                }
            }
            else if (line.StartsWith("    - "))
            {
                // second level dependency (child)
                var childData = line.Replace("    - ", string.Empty).Replace("\"", string.Empty).Split(" ");
                var childName = BuildName(childData[0]);
                currentDep.Children.Add(childName);
            }
        }
        if (!string.IsNullOrEmpty(currentDep.Name))
        {
            //save the last dependency
            allDependencies.TryAdd(currentDep.Name, currentDep);
        }
        return allDependencies;
    }
    private static string BuildName(string name) => !name.Contains("/") ? 
        $"{name}:{name}" : name.Replace("/", ":");

    /// <summary>
    /// Each pod gets a fresh Guid node id. A child is linked with the version of its own entry only
    /// when that entry exists; otherwise a warning is logged and no link is made.
    /// </summary>
    private IDictionary<string, ResolvedDependencyV2> GetResolvedDependenciesV2(IDictionary<string, PodfileLockDependency> dependencies)
    {
        var resolvedDependencies = new Dictionary<string, ResolvedDependencyV2>();
        foreach (var (name, dep) in dependencies)
        {
            var resolvedDependency = CreateResolvedDependency(Guid.NewGuid(),dep.Name, dep.Version, dep.IsDirect);
            foreach (var childName in dep.Children)
            {
                if (dependencies.TryGetValue(childName, out var childDep))
                {
                    resolvedDependency.Children.Add(new ChildDependencyId(childName, childDep.Version));
                }
                else
                {
                    _logger.Warning($"The dependency {childName} was not found in the lock file.");
                }
            }
            resolvedDependencies.Add(name, resolvedDependency);
        }
        return resolvedDependencies;
    }
    private static ResolvedDependencyV2 CreateResolvedDependency(Guid nodeId, string name, string version, bool isDirect) =>
        new(nodeId,name, version, isDirect, false, ResolvingModuleType.CocoaPods, false, false, null, null, default, default, default);

    /// <summary>
    /// Strips the "  - " prefix and keeps the first token without its surrounding quotes, so
    /// ""Firebase/Core (= 8.0)"" gives "Firebase/Core". That is the form the pod names are checked
    /// against before BuildName changes them.
    /// </summary>
    private static string ParseDirectPodLine(string line)
    {
        line = line.Replace("  - ", string.Empty);
        return line.Split(" ")[0].TrimStart('"').TrimEnd('"');
    }
}
