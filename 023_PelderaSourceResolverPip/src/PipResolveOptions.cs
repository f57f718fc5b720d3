using System.Collections.Generic;
using System.Collections.ObjectModel;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Pip;

/// <inheritdoc />
internal sealed class PipResolveOptions : ResolveOptions
{
    /// <summary>
    /// Python 3 is tried first and Python 2 only as the fallback.
    /// </summary>
    public static readonly PythonVersion DefaultPythonVersion = PythonVersion.Python3;

    public static readonly PythonVersion FallbackPythonVersion = PythonVersion.Python2;

    /// <summary>
    /// This is one read-only list shared by every options instance, so no caller can reorder it for
    /// the others.
    /// </summary>
    public static readonly IEnumerable<PythonVersion> DefaultVersionsByPriority =
        new ReadOnlyCollection<PythonVersion>(new[] { DefaultPythonVersion, FallbackPythonVersion });

    /// <inheritdoc />
    public PipResolveOptions(string dependencyResolver = nameof(PipRequirementsDependencyResolver), bool fileShouldNotBeResolved = false) : base(DependencyType.Pip, dependencyResolver)
    {
        // True makes the setup-tools resolver skip the file and report it as not assigned.
        FileShouldNotBeResolved = fileShouldNotBeResolved;
    }

    /// <summary>
    /// Determines whether this file should be resolved by Pip depending on existence of another file (e.g. (SetupTools)pyproject.toml to (Requirements)setup.py or setup.cfg).
    /// </summary>
    public bool FileShouldNotBeResolved { get; set; }

    /// <summary>
    /// Reflects the order of priority of the Python version.
    /// </summary>
    public IEnumerable<PythonVersion> VersionsByPriority { get; set; } = DefaultVersionsByPriority;
}
