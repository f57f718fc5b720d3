/*
 * Drives the dependency resolution service resolved from the domain registrar. A run is reset,
 * nodes and child links are added, and EndDependencyResolution turns them into packages carrying
 * Ids, direct flags and child Ids. The last test feeds indented rows through the text-tree
 * resolver instead. Dependency gives every node a new Guid, version 1.0 and no development flag,
 * so the tests show that nodes are matched by package rather than by Guid.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Xunit;

namespace ScaResolver.Tests.PackageManagersDomain;

public class DependencyResolutionServiceTests
{
    private static IDependencyResolutionService CreateService()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        return builder.Build().Resolve<IDependencyResolutionService>();
    }

    private static ResolvedDependencyV2 Dependency(string name, bool isDirect) =>
        new(Guid.NewGuid(), name, "1.0", isDirect, false, ResolvingModuleType.CocoaPods);

    [Fact]
    public void AddedNodesAndChildLinksBecomeDirectAndTransitivePackages()
    {
        var service = CreateService();
        service.ResetDependencyResolution();
        service.SetPackageManagerFile("ios/Podfile");
        service.SetResolvingModuleType(ResolvingModuleType.CocoaPods);
        service.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        var app = Dependency("App", true);
        var net = Dependency("Net", false);
        service.AddDependency(app);
        service.AddChildDependency(app, net);
        // Log is only ever added as a child, never through AddDependency, yet it still becomes a
        // package in the result.
        service.AddChildDependency(net, Dependency("Log", false));
        // An equivalent package added again is the same node.
        Assert.Equal(service.AddDependency(net), service.AddDependency(Dependency("Net", false)));

        var result = service.EndDependencyResolution();

        Assert.Equal(("ios/Podfile", DependencyResolverStatus.FullResults, ResolvingModuleType.CocoaPods),
            (result.PackageManagerFile, result.DependencyResolverStatus, result.ResolvingModuleType));
        var byName = result.Dependencies.ToDictionary(d => d.Id.Name);
        Assert.Equal(["App", "Log", "Net"], byName.Keys.Order());
        Assert.True(byName["App"].IsDirect);
        Assert.False(byName["Net"].IsDirect || byName["Log"].IsDirect);
        Assert.Equal(byName["Net"].Id, Assert.Single(byName["App"].Children));
        Assert.Equal(byName["Log"].Id, Assert.Single(byName["Net"].Children));
        Assert.Empty(byName["Log"].Children);
    }

    [Fact]
    public void ANodeMarkedDirectJoinsTheDirectNodeOfTheSamePackageWithItsLinks()
    {
        var service = CreateService();
        service.ResetDependencyResolution();
        var app = Dependency("App", true);
        var net = Dependency("Net", false);
        service.AddDependency(app);
        // A direct Net is added before the non-direct Net is linked under App. Marking Net direct
        // merges the two into one direct package that keeps both App's link and the Log child.
        service.AddDependency(Dependency("Net", true));
        service.AddChildDependency(app, net);
        service.AddChildDependency(net, Dependency("Log", false));

        service.MarkDependenciesAsDirect(d => d.Id.Name == "Net");

        var byName = service.EndDependencyResolution().Dependencies.ToDictionary(d => d.Id.Name);
        Assert.Equal(["App", "Log", "Net"], byName.Keys.Order());
        Assert.True(byName["Net"].IsDirect);
        Assert.Equal(byName["Net"].Id, Assert.Single(byName["App"].Children));
        Assert.Equal(byName["Log"].Id, Assert.Single(byName["Net"].Children));
    }

    /// <summary>
    /// Hierarchy is the indentation depth. ShouldBeIgnored marks rows, such as project rows, that
    /// are dropped while their children are kept.
    /// </summary>
    private sealed record Row(int Hierarchy, string Name, bool ShouldBeIgnored = false) : ITextTreeRow
    {
        public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect) => Dependency(Name, isDirect);
    }

    [Fact]
    public void TextTreeRowsNestByIndentationAndIgnoredRowsHandTheirChildrenUp()
    {
        var service = CreateService();
        // Trace: A at depth 1 is direct, with children B and D, and B has child C. "project :lib"
        // is ignored, so E moves up to direct. F is direct, and the ignored "project :core" under
        // it passes B up to F, with C staying under B.
        TextTreeDependencyResolver<Row>.ResolveTreeDependencies(
        [
            new(1, "A"), new(2, "B"), new(3, "C"), new(2, "D"),
            new(1, "project :lib", true), new(2, "E"),
            new(1, "F"), new(2, "project :core", true), new(3, "B"), new(4, "C")
        ], service);

        var byName = service.EndDependencyResolution().Dependencies.ToDictionary(d => d.Id.Name);
        Assert.Equal(["A", "B", "C", "D", "E", "F"], byName.Keys.Order());
        // Direct packages are only the depth-1 rows plus E, whose ignored parent sat at depth 1.
        Assert.Equal(["A", "E", "F"], byName.Values.Where(d => d.IsDirect).Select(d => d.Id.Name).Order());
        Assert.Equal(["B", "D"], byName["A"].Children.Select(c => c.Name).Order());
        // B under the ignored project row hangs from F, and is the same node as B under A.
        Assert.Equal(byName["B"].Id, Assert.Single(byName["F"].Children));
        Assert.Equal(byName["C"].Id, Assert.Single(byName["B"].Children));
    }
}
