using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Xunit;

namespace ScaResolver.Tests.Infrastructure;

public class InfrastructureTests
{
    [Fact]
    public void IncludeAndExcludePatternsSelectManifests()
    {
        var include = new ScanFilePattern(["requirements.txt,requirements-*.txt", "package.json"]);
        var arguments = new ScanArguments { ExcludePatterns = new ScanFilePattern("tests/**, *.lock") };
        var defaults = DefaultExcludePatterns.GetAdditionalScanExcludePattern(arguments);

        Assert.True(include.IsMatchingAnyPattern(@"api\requirements-dev.txt"));
        Assert.True(include.IsMatchingAnyPattern("web/package.json"));
        Assert.False(include.IsMatchingAnyPattern("web/package.json.bak"));
        Assert.True(arguments.ExcludePatterns.IsMatchingAnyPattern("tests/unit/requirements.txt"));
        Assert.True(arguments.ExcludePatterns.IsMatchingAnyPattern("ios/Podfile.lock"));
        Assert.False(arguments.ExcludePatterns.IsMatchingAnyPattern("src/tests.txt"));
        Assert.True(defaults.IsMatchingAnyPattern("web/node_modules/left-pad/package.json"));
        Assert.False(defaults.IsMatchingAnyPattern("web/package.json"));

        arguments.OverrideDefaultExcludePattern = true;
        Assert.Empty(DefaultExcludePatterns.GetAdditionalScanExcludePattern(arguments).Patterns);
    }

    [Fact]
    public void ExtractionBudgetRefusesPastItsLimit()
    {
        var budget = new ExtractionBudget(100, 10, 50f);

        budget.Consume(60);
        budget.EnsureCanConsume(40);
        Assert.Throws<InvalidOperationException>(() => budget.EnsureCanConsume(41));
        Assert.Throws<InvalidOperationException>(() => budget.Consume(41));
        budget.Consume(40);
        Assert.Throws<InvalidOperationException>(() => budget.Consume(1));
    }
}
