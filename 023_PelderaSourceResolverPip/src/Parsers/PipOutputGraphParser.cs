using Newtonsoft.Json.Linq;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Pip.Parsers;

/// <summary>
/// Reads pipdeptree's JSON, which lists each installed package with the packages it requires. Only the direct
/// packages and what they require are kept, so the tools and global packages of the environment are left out;
/// packages that failed to install are not in the graph and are added by the caller.
/// </summary>
internal sealed class PipOutputGraphParser : IPipOutputGraphParser
{
    public void Parse(IDependencyResolutionService dependencyResolutionService, ISet<string> directDependencies,
        IEnumerable<Package>? potentialPrivate, string output)
    {
        var packages = JArray.Parse(output).ToDictionary(entry => Name(entry["package"]!));
        var dependencies = new Dictionary<string, ResolvedDependencyV2>();
        var pending = new Queue<string>();

        ResolvedDependencyV2 Add(string name)
        {
            if (!dependencies.TryGetValue(name, out var dependency))
            {
                dependency = new ResolvedDependencyV2(Guid.NewGuid(), name, (string?)packages[name]["package"]!["installed_version"],
                    directDependencies.Contains(name), false, ResolvingModuleType.LanguageScript);
                dependencies[name] = dependency;
                dependencyResolutionService.AddDependency(dependency);
                pending.Enqueue(name);
            }

            return dependency;
        }

        foreach (var name in directDependencies.Where(packages.ContainsKey))
        {
            Add(name);
        }

        while (pending.TryDequeue(out var name))
        {
            foreach (var child in packages[name]["dependencies"]!.Select(Name).Where(packages.ContainsKey))
            {
                dependencyResolutionService.AddChildDependency(dependencies[name], Add(child));
            }
        }
    }

    private static string Name(JToken package) => PipRequirementsParser.NormalizePackageName((string)package["key"]!);
}
