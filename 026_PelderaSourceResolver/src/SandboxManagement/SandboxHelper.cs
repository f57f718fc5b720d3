/*
 * Decides from a status string whether a sandbox is not running. SCANNING or an absolute
 * http/https URL means running; null, empty or anything else means not running.
 */
namespace Peldera.SourceResolver.SandboxManagement;

public static class SandboxHelper
{
    public static bool SandboxNotRunning(string status)
    {
        if (string.IsNullOrEmpty(status))
            return true;

        if (status == "SCANNING")
            return false;

        if (IsValidUrl(status))
            return false;

        return true;
    }

    private static bool IsValidUrl(string source)
    {
        return Uri.TryCreate(source, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
