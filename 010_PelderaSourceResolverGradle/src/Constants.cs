/*
 * Gradle's build and settings file names, and its reported package manager name.
 */
namespace Peldera.SourceResolver.Gradle;

public static class Constants
{
    public const string BuildFileName = "build.gradle";
    public const string SettingsFileName = "settings.gradle";
    public const string PackageManager = "Gradle";
}
