/*
 * A closed set of execution environments, each a static instance made by the private constructor
 * from a package-manager key, an Env, an image name and version, and resource quantities in
 * Kubernetes notation such as 512Mi or 250m. Callers read the image through GetImage or ToString,
 * which gives Name:Version, and the sizes through their getters. Equality compares Key, Env and
 * the Name:Version text, so two instances are equal only when all three agree.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

/// <summary>
/// Where a package manager's commands run: Key names the package manager, Env the environment, and
/// Name:Version the image; environments sharing a Name share one container.
/// </summary>
public sealed class ExecutionEnvironment : Enumeration
{
    /// <summary>
    /// Default and Lerna pass allocate: false, so AllocateEnvironment is false for them; every
    /// other instance keeps the default true.
    /// </summary>
    public static readonly ExecutionEnvironment Default = new("DEFAULT", "Default", "Default", "latest", allocate: false);
    public static readonly ExecutionEnvironment Npm7 = new("NPM", "Npm", "Npm", "7");
    /// <summary>
    /// Lerna shares Key NPM and the Npm:7 image with Npm7 but has a different Env, so the two are
    /// not equal.
    /// </summary>
    public static readonly ExecutionEnvironment Lerna = new("NPM", "Lerna", "Npm", "7", allocate: false);
    public static readonly ExecutionEnvironment CocoaPods = new("COCOAPODS", "CocoaPods", "CocoaPods", "latest");
    // Python 2.7 is end-of-life, so it is kept out of FedRAMP environments.
    public static readonly ExecutionEnvironment PipPython27 = new("PYTHON", "Pip", "PipPython27", "2.7", fedRamp: false);
    /// <summary>
    /// The Pip instances share Key PYTHON and Env Pip; only the image tells them apart, e.g.
    /// PipPython311:3.11 against PipPython312:3.12.
    /// </summary>
    public static readonly ExecutionEnvironment PipPython311 = new("PYTHON", "Pip", "PipPython311", "3.11");
    public static readonly ExecutionEnvironment PipPython312 = new("PYTHON", "Pip", "PipPython312", "3.12");
    public static readonly ExecutionEnvironment PipPython313 = new("PYTHON", "Pip", "PipPython313", "3.13");
    public static readonly ExecutionEnvironment PipPython314 = new("PYTHON", "Pip", "PipPython314", "3.14");
    /// <summary>
    /// Gradle instances ask for more than the defaults: a 1Gi memory request, a 4Gi limit and 500m
    /// CPU instead of 512Mi, 2Gi and 250m.
    /// </summary>
    public static readonly ExecutionEnvironment GradleJdk8 = new("GRADLE", "Gradle", "GradleJdk8", "8", "1Gi", "4Gi", "500m");
    public static readonly ExecutionEnvironment GradleJdk11 = new("GRADLE", "Gradle", "GradleJdk11", "11", "1Gi", "4Gi", "500m");
    public static readonly ExecutionEnvironment GradleJdk17 = new("GRADLE", "Gradle", "GradleJdk17", "17", "1Gi", "4Gi", "500m");
    public static readonly ExecutionEnvironment GradleJdk21 = new("GRADLE", "Gradle", "GradleJdk21", "21", "1Gi", "4Gi", "500m");
    public static readonly ExecutionEnvironment GradleJdk25 = new("GRADLE", "Gradle", "GradleJdk25", "25", "1Gi", "4Gi", "500m");

    private readonly string _name;
    private readonly string _version;
    private readonly string _memoryRequest;
    private readonly string _memoryLimit;
    private readonly string _cpuRequest;

    /// <summary>
    /// Optional parameters supply the default sizes and make allocation and FedRAMP permission true
    /// unless overridden; only PipPython27 sets fedRamp to false.
    /// </summary>
    private ExecutionEnvironment(string key, string env, string name, string version, string memoryRequest = "512Mi",
        string memoryLimit = "2Gi", string cpuRequest = "250m", bool allocate = true, bool fedRamp = true)
    {
        Key = key;
        Env = env;
        _name = name;
        _version = version;
        _memoryRequest = memoryRequest;
        _memoryLimit = memoryLimit;
        _cpuRequest = cpuRequest;
        AllocateEnvironment = allocate;
        IsAllowedInFedRamp = fedRamp;
    }

    public string Key { get; }
    public string Env { get; }
    public bool AllocateEnvironment { get; }
    public bool IsAllowedInFedRamp { get; }

    /// <summary>
    /// Returns name and version apart; ToString joins the same two values with a colon.
    /// </summary>
    public (string type, string version) GetImage() => (_name, _version);
    public string GetMemoryRequest() => _memoryRequest;
    public string GetMemoryLimit() => _memoryLimit;
    public string GetCpuRequest() => _cpuRequest;

    public override string ToString() => $"{_name}:{_version}";
    /// <summary>
    /// The explicit cast gives the same Name:Version text, e.g. (string)GradleJdk17 is
    /// "GradleJdk17:17".
    /// </summary>
    public static explicit operator string(ExecutionEnvironment environment) => environment.ToString();

    /// <summary>
    /// Compares Key, Env and Name:Version as a tuple; the resource sizes and flags take no part,
    /// and null or another type gives false.
    /// </summary>
    public override bool Equals(object? obj) =>
        obj is ExecutionEnvironment other && (Key, Env, ToString()) == (other.Key, other.Env, other.ToString());
    /// <summary>
    /// Hashes the same three values Equals compares, so equal instances hash alike in sets and
    /// dictionaries.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Key, Env, ToString());
    /// <summary>
    /// Goes through the static object.Equals, which treats two nulls as equal and a single null as
    /// unequal before calling the override.
    /// </summary>
    public static bool operator ==(ExecutionEnvironment? left, ExecutionEnvironment? right) => Equals(left, right);
    public static bool operator !=(ExecutionEnvironment? left, ExecutionEnvironment? right) => !Equals(left, right);
}
