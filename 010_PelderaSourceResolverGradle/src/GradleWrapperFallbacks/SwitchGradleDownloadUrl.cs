/*
 * Rewrites the `distributionUrl` line of the Gradle wrapper properties to point at Gradle's public
 * distribution host. It keeps the existing zip file name, or builds `gradle-{version}-bin.zip`
 * when a version is given. For example, "8.5" gives `.../distributions/gradle-8.5-bin.zip`.
 */
using Peldera.SourceResolver.Gradle.Models;
using System.IO.Abstractions;
using Peldera.SourceResolver.Gradle.Fallback.Templates;

namespace Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

public sealed class SwitchGradleDownloadUrl(GradleWrapperUtil util, string projectRoot,
    string? gradleVersion = null) : IFallback
{
    public void Apply()
    {
        var (distributionUrl, index) = util.GetDistributionUrlEntry(projectRoot);

        string zipFileName;
        if (string.IsNullOrEmpty(gradleVersion))
        {
            zipFileName = distributionUrl!.Split("/").Last();
        }
        else
        {
            zipFileName = $"gradle-{gradleVersion}-bin.zip";
        }

        // The colon after "https" is escaped with a backslash, as the properties format requires.
        var text = $"distributionUrl=https\\://services.gradle.org/distributions/{zipFileName}";

        // The new line replaces the original entry at the position that `GetDistributionUrlEntry`
        // reported.
        util.ReplaceLine(projectRoot, text, index);
    }
}
