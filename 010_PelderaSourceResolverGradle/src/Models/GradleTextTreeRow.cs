/*
 * Parses the text of Gradle's dependency tree into rows and converts each row into a resolved
 * dependency. `Parse` splits the output into blank-line-separated configuration blocks and keeps
 * them according to the included and excluded scope names. It first collects
 * group:artifact:version keys from runtime scopes, then parses every remaining line into a row
 * that carries its nesting depth and scope flags. The runtime key set lets a compile-only
 * dependency drop its provided flag when the same version is also on a runtime scope. A line
 * reporting FAILED marks the whole result partial, and other lines without a fixed version are
 * dropped.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using ParsingResult =
    Peldera.SourceResolver.PackageManagersDomain.Models.DependencyServiceResolutionResult<Peldera.SourceResolver.Gradle.Models.IGradleTextTreeRow>;

namespace Peldera.SourceResolver.Gradle.Models;

public sealed class GradleTextTreeRow : IGradleTextTreeRow
{
    // https://regex101.com/r/jkLHCh/1
    private static readonly Regex PrivateVersionSuffix = new(
        @"^(?<openRange>[()\[\]])(?<rangeLimits>[^()\[\]]+)(?<closeRange>[()\[\]])$|^(?<rangeLowerbound>[^+]*)\+$",
        RegexOptions.Compiled);

    /// <summary>
    /// These are the tree-drawing characters Gradle prints before rows. They are trimmed off before
    /// searching for the "-- " marker and before reading the group id, and they also locate the
    /// first tree line.
    /// </summary>
    private readonly char[] _dependencyCharsPrefix = ['+', '|', '\\'];
    private string GroupId { get; set; }

    private string ArtifactId { get; set; }

    private string? Version { get; set; }

    private bool Development { get; set; }

    private bool Plugin { get; set; }
    /// <summary>
    /// This is the offset just past the "-- " marker after trimming leading tree characters, so
    /// deeper rows get larger values: 4 for "+--- g:a:1" and 9 for "|    \--- g:b:2".
    /// </summary>
    public int Hierarchy { get; set; }
    /// <summary>
    /// Only rows whose group is "project" get this set.
    /// </summary>
    public bool ShouldBeIgnored { get; set; }

    private bool IsProvided { get; set; }
    /// <summary>
    /// The dependency name joins group and artifact with a colon. A new Guid is created on each
    /// call, so repeated calls on one row give different ids.
    /// </summary>
    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
    {
        var resolvedDependency = new ResolvedDependencyV2(Guid.NewGuid(), GroupId + ":" + ArtifactId, Version,
            isDirect, Development, ResolvingModuleType.Gradle, Plugin, false, new ResolvedDependencyAdditionalData
            {
                ArtifactId = ArtifactId,
                GroupId = GroupId
            }, isProvided: IsProvided);
        return resolvedDependency;
    }


    /// <summary>
    /// Holds one configuration block: the configuration name from its header line, and the tree
    /// lines below that header.
    /// </summary>
    private sealed class GroupDependencies
    {
        public string? Group { get; set; }
        public IReadOnlyCollection<string>? DependencyTextRows { get; set; }
    }

    public ParsingResult Parse(string rawOutput,
        ICollection<string>? excludedScopes = null,
        ICollection<string>? includedScopes = null,
        ICollection<string>? devDependenciesScopes = null,
        ICollection<string>? pluginDependenciesScopes = null)
    {
        var rawDeps = rawOutput.Split(new[] { "\n", Environment.NewLine }, StringSplitOptions.None);
        // The blocks are materialised once because both the runtime-key pass and the main pass
        // enumerate them.
        var splitOutput = SplitGradleOutputByDependencyConfigurations(rawDeps, excludedScopes, includedScopes).ToList();
        // This must run before the main pass, because `ParseSingleOutputLine` checks each
        // provided-scope dependency against this set.
        var runtimeDependencies = CollectedRuntimeDependencies(splitOutput);

        // The same section and line filters are used as in the runtime pass, so both passes see
        // the same rows, in the order they appear in the output.
        var (isPartial, deps) = splitOutput.Where(deps => !ShouldIgnoreSection(deps.DependencyTextRows!))
            .SelectMany(deps => deps.DependencyTextRows!
                .Where(l => !ShouldIgnoreLine(l))
                .Select(dependencyRow => ParseSingleOutputLine(dependencyRow,
                    deps.Group!,
                    devDependenciesScopes,
                    pluginDependenciesScopes, runtimeDependencies)))
            .Aggregate((false, ImmutableList<IGradleTextTreeRow>.Empty),
                (result, rowResult) =>
                {
                    var (partial, dependencies) = result;
                    var (isPartialRow, dependency) = rowResult;
                    // Null rows (failed, versionless or ranged entries) are skipped, but a failure
                    // still counts toward the partial flag.
                    if (dependency is not null) dependencies = dependencies.Add(dependency);

                    // Once any row reports a failure, the result stays partial.
                    return (partial || isPartialRow, dependencies);
                });

        return new ParsingResult
        {
            Dependencies = deps,
            IsPartialResult = isPartial
        };
    }

    /// <summary>
    /// Builds "group:artifact:version" keys from runtime scopes only. Entries that failed or have
    /// no version add nothing.
    /// </summary>
    private HashSet<string> CollectedRuntimeDependencies(IEnumerable<GroupDependencies> rawDependencies)
    {
        var providedDependencies = new HashSet<string>();
        foreach (var deps in rawDependencies
                     .Where(dep =>
                         IsRuntimeScoped(dep.Group!) && !ShouldIgnoreSection(dep.DependencyTextRows!)))
        {
            foreach (var line in deps.DependencyTextRows!
                         .Where(l => !ShouldIgnoreLine(l)))
            {
                ExtractGradleDependencyProperties(line, out var groupId, out var artifactId, out var version, out _,
                    out var fail);
                if (!fail && !version.IsNullOrWhitespace())
                    providedDependencies.Add($"{groupId}:{artifactId}:{version}");
            }
        }

        return providedDependencies;
    }

    /// <summary>
    /// For example, "runtimeClasspath" matches, but "testRuntimeClasspath" does not because it also
    /// contains "test".
    /// </summary>
    private static bool IsRuntimeScoped(string group)
    {
        return group.Contains("Runtime", StringComparison.InvariantCultureIgnoreCase) &&
               !group.Contains("test", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool IsProvidedScope(string group)
    {
        return group.Contains("compileOnly", StringComparison.InvariantCultureIgnoreCase) ||
               group.Contains("annotationProcessor", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool ShouldIgnoreLine(string line)
    {
        // Lines carrying the "(n)" or "(c)" markers are skipped in every pass.
        return line.Contains("(n)") || line.Contains("(c)");
    }

    private IEnumerable<GroupDependencies> SplitGradleOutputByDependencyConfigurations(
        IReadOnlyCollection<string> gradleOutput,
        ICollection<string>? excludedScopes = null,
        ICollection<string>? includedScopes = null)
    {
        var result = new List<GroupDependencies>();

        // Null or empty output yields no blocks.
        if (gradleOutput is null || gradleOutput.Count == 0) return result;

        excludedScopes ??= new List<string>();
        includedScopes ??= new List<string>();

        // Scanning starts at the header line above the first tree row, so any text Gradle prints
        // earlier is not treated as a block.
        var startingIndex = FindStartingIndex(gradleOutput);

        var index = startingIndex;

        while (index < gradleOutput.Count)
        {
            // A block runs up to the next blank or whitespace-only line; if the current line is
            // itself blank, the block is empty.
            var listOfLines = gradleOutput
                .Skip(index)
                .TakeWhile(s => !s.IsNullOrWhitespace())
                .ToList();
            // We are inside of a Gradle scope. Check if we need to map deps scope.
            if (listOfLines.Any())
            {
                var confName = ParseConfigurationName(listOfLines.First());

                // Since && binds tighter than ||, a non-empty include list alone decides which
                // blocks to keep. The exclude list applies only when no include list is given.
                if (includedScopes.Count > 0 && includedScopes.Contains(confName) ||
                    !includedScopes.Any() && !excludedScopes.Contains(confName))
                    result.Add(new GroupDependencies
                    {
                        Group = confName,
                        DependencyTextRows = listOfLines
                            .Skip(1) // Group name
                            .ToList()
                    });
            }

            // The +1 steps over the blank separator line, and an empty block advances the index by
            // exactly one.
            index += listOfLines.Count + 1;
        }

        return result;
    }

    /// <summary>
    /// For example, if the first line starting with '+', '|' or '\' is at index 5, this returns 4,
    /// the configuration header. With no such line it returns the count, so no blocks are produced.
    /// </summary>
    private int FindStartingIndex(IReadOnlyCollection<string> gradleOutput)
    {
        var lines = gradleOutput
            .Select((line, index) => new { line, index })
            .Where(tuple => _dependencyCharsPrefix.Any(tuple.line.StartsWith))
            .Select(tuple => tuple.index);

        return lines.Any() ? lines.First() - 1 : gradleOutput.Count;
    }

    /// <summary>
    /// A block is skipped when it has no rows, when it reads "No dependencies", or when its first
    /// row lacks the "-- " tree marker.
    /// </summary>
    private bool ShouldIgnoreSection(IReadOnlyCollection<string> flatDependencies)
    {
        return flatDependencies.IsNullOrEmpty() || // When the dependency tree shows no content beyond a scope
               flatDependencies.First().Equals("No dependencies") ||
               GetHierarchyLevel(flatDependencies.First().Trim()) < 0;
    }

    private (bool isPartialResult, IGradleTextTreeRow) ParseSingleOutputLine(string flatDependencyLine,
        string dependencyGroup,
        ICollection<string> devDependenciesScopes,
        ICollection<string> pluginDependenciesScopes,
        HashSet<string> runtimeDependencies)
    {
        ExtractGradleDependencyProperties(flatDependencyLine, out var groupId, out var artifactId, out var version,
            out var hierarchyIndex, out var fail);
        // A FAILED resolution gives no row but flags the result as partial.
        if (fail)
            return (true, null);

        pluginDependenciesScopes ??= new List<string>();
        var isPlugin = pluginDependenciesScopes.Contains(dependencyGroup);

        // Project rows get version "1", are marked development and ignored, and are returned
        // before the version checks.
        if (groupId.EqualsIgnoreCase("project"))
            return (false, new GradleTextTreeRow
            {
                GroupId = groupId,
                ArtifactId = artifactId,
                Version = "1",
                Hierarchy = hierarchyIndex,
                Development = true,
                Plugin = isPlugin,
                ShouldBeIgnored = true
            });


        // Missing or ranged versions drop the row without marking the result partial.
        if (version.IsNullOrWhitespace() || IsRangedVersion(version)) return (false, null);

        devDependenciesScopes ??= new List<string>();
        // Development status comes from scope names containing "test" or "development", compared
        // case-insensitively, or from the caller's list.
        var isDevelopment = dependencyGroup.Contains("test", StringComparison.InvariantCultureIgnoreCase) ||
                            dependencyGroup.Contains("development", StringComparison.InvariantCultureIgnoreCase) ||
                            devDependenciesScopes.Contains(dependencyGroup);

        // A compile-only or annotation-processor scope counts as provided only if the exact same
        // group:artifact:version was not collected from a runtime scope.
        var isProvided = IsProvidedScope(dependencyGroup) 
            && !runtimeDependencies.Contains($"{groupId}:{artifactId}:{version}");

        var row = new GradleTextTreeRow
        {
            GroupId = groupId,
            ArtifactId = artifactId,
            Version = version,
            Hierarchy = hierarchyIndex,
            Development = isDevelopment,
            Plugin = isPlugin,
            IsProvided = isProvided
        };

        return (false, row);
    }

    private void ExtractGradleDependencyProperties(string flatDependencyLine,
        out string groupId,
        out string artifactId,
        out string? version,
        out int hierarchyIndex,
        out bool fail)
    {
        // The line is split on ':' and the branch depends on the part count. For example, "+---
        // g:a:1.0 -> 1.1" gives three parts, whose last part holds the version.
        var split = flatDependencyLine.TrimEnd().Split(':');
        hierarchyIndex = GetHierarchyLevel(flatDependencyLine);

        artifactId = string.Empty;
        groupId = string.Empty;
        version = string.Empty;
        fail = false;

        // A line without the "-- " marker leaves every field empty and is not treated as a
        // failure.
        if (hierarchyIndex < 0) return;

        // Remove prefixes
        groupId = split[0].Trim(_dependencyCharsPrefix)[hierarchyIndex..].Trim();
        if (split.Length == 3)
        {
            artifactId = split[1].Trim();

            // With "->", the resolved version on the right wins: "1.0 -> 1.1" gives "1.1".
            var versionFailed = split[2].Split("->");

            if (versionFailed.Last().EndsWith("FAILED", StringComparison.OrdinalIgnoreCase))
            {
                fail = true;
                return;
            }

            version = CleanVersion(versionFailed.Last());
        }
        else if (split.Length < 2)
        {
            // That means that there are no other dependencies specified, this is another validation mechanism.
            return;
        }

        // This catches two-part lines such as "+--- g:a -> 1.2", where Gradle prints only the
        // resolved version. For a three-part line, split[1] is just the artifact and normally has
        // no arrow.
        var artifactIdVersion = split[1].Split("->");

        if (artifactIdVersion.Length == 2)
        {
            artifactId = artifactIdVersion[0].Trim();
            if (artifactIdVersion[1].EndsWith("FAILED", StringComparison.OrdinalIgnoreCase))
            {
                fail = true;
                return;
            }

            version = CleanVersion(artifactIdVersion[1]);
        }

        // For "+--- project :app", the group becomes "project" and the artifact ":app"'s name
        // "app".
        if (split.Length == 2 && split[0].TrimEnd().EndsWith("project")) artifactId = split[1];
    }

    /// <summary>
    /// For example, "1.1 (*)" becomes "1.1".
    /// </summary>
    private static string CleanVersion(string originalVersion)
    {
        return originalVersion
            .Replace("(n)", "")
            .Replace("(*)", "")
            .Replace("(c)", "")
            .Replace("FAILED", string.Empty)
            .Trim();
    }

    /// <summary>
    /// Returns -1 when there is no "-- " marker, and callers use that value to reject sections and
    /// lines.
    /// </summary>
    private int GetHierarchyLevel(string flatDependencyLine)
    {
        var indexOfHierarchySeparator = flatDependencyLine
            .Trim(_dependencyCharsPrefix)
            .IndexOf("-- ", StringComparison.Ordinal);

        if (indexOfHierarchySeparator < 0)
            return indexOfHierarchySeparator;

        return indexOfHierarchySeparator + "-- ".Length;
    }

    private static string ParseConfigurationName(string firstLine)
    {
        // Starting in Gradle 6.4, the dependency tree printed by Gradle has the help text in the same
        // line as the configuration name, separated by a " - " 
        // Check https://regex101.com/r/TzyYM6/1 or test.
        var indexOfHelpTextSeparator = firstLine.IndexOf(" - ", StringComparison.Ordinal);
        // For example, "compileClasspath - Compile classpath for source set 'main'." gives
        // "compileClasspath". A separator at position 0 also returns the whole line.
        if (indexOfHelpTextSeparator < 1) return firstLine; // No separator found
        return firstLine[..indexOfHelpTextSeparator];
    }

    /// <summary>
    /// The pattern matches a whole bracketed span such as "[1.0,2.0)", or text ending in a single
    /// '+' such as "1.2.+". A plain "1.2.3" does not match.
    /// </summary>
    private bool IsRangedVersion(string version)
    {
        return PrivateVersionSuffix.Match(version).Success;
    }
}
