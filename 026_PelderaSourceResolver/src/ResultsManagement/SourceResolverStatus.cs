/*
 * Upper-case status strings kept as shared constants, so that the code writing a status and the
 * code reading it compare exactly the same text.
 */
namespace Peldera.SourceResolver.ResultsManagement;

public static class SourceResolverStatus
{
    public const string DependencyResolutionDisabled = "DEPENDENCYRESOLUTIONDISABLED";
    public const string Scanning = "SCANNING";
    public const string Completed = "COMPLETED";
    public const string Failed = "FAILED";
    public const string Retry = "RETRY";
    public const string InvalidLinkUrl = "INVALIDLINKURL";
    public const string InvalidLanguageVersion = "INVALIDLANGUAGEVERSION";
}
