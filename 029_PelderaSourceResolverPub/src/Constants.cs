/*
 * Holds the lock file name that both the scan pattern and the analyser match.
 */
namespace Peldera.SourceResolver.Pub;

public static class Constants
{
    public const string LockFileName = "pubspec.lock";
}
