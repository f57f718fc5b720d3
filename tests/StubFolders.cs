namespace ScaResolver.Tests;

/// <summary>
/// The stand-ins' folders under stubs/, for the tests that put one first on PATH.
/// </summary>
public static class StubFolders
{
    public static string OnPath(string name) =>
        $"{Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs", name))}:{Environment.GetEnvironmentVariable("PATH")}";
}
