/*
 * Fills the result's cloud settings, taking each flag first and the file's value when the flag is
 * missing or empty.
 */
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public static class ScaConfigurationFlagsExtensions
{
    public static void HandleScaConfigurationFlags(this IScaConfigurationFlags flags,
        ScaResolverConfiguration result, IScaResolverConfiguration file)
    {
        // The app URL is required: when neither the flag nor the file supplies one, ThrowIfNull
        // stops the merge.
        result.ScaAppUrl = flags.ScaAppUrl.Or(file.ScaAppUrl).ThrowIfNull(nameof(result.ScaAppUrl));
        result.Account = flags.Account.Or(file.Account);
        result.Username = flags.Username.Or(file.Username);
        result.Password = flags.Password.Or(file.Password);
        result.SsoProviderName = flags.SsoProviderName.Or(file.SsoProviderName);
        // The flag list is used only when it has entries, and otherwise the file's list; the
        // chosen list is then passed through Trim.
        result.ScanTags = flags.ScanTags.OrIfEmpty(file.ScanTags).Trim();
        // Uses ?? rather than Or because the severity is a nullable enum.
        result.SeverityThreshold = flags.SeverityThreshold ?? file.SeverityThreshold;
        result.ReportPath = flags.ReportPath.Or(file.ReportPath);
        result.ReportType = flags.ReportType.Or(file.ReportType);
        result.ReportExtension = flags.ReportExtension.OrIfEmpty(file.ReportExtension).Trim();
        result.ReportContent = flags.ReportContent.OrIfEmpty(file.ReportContent).Trim();
    }
}
