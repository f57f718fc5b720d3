/*
 * Builds Kubernetes YAML manifests by loading embedded templates, replacing their {Token}
 * placeholders, and writing the text to a given path. CreateSandboxTemplate fills the sandbox pod
 * template with one package manager container per execution environment, plus environment
 * variables read by reflection, a timeout, names, a shared volume, node scheduling and an optional
 * CA certificate volume, and returns the pod name. CreatePullImagesTemplate fills a separate
 * template that lists every eligible package manager image and returns the deployment name.
 * Generated fragments pass through AppendIndentString so their leading spaces match where the
 * placeholders sit in the templates. The scan arguments and cancellation token are captured once
 * at construction.
 */
using System.Reflection;
using System.Text;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;
using Peldera.SourceResolver.CommandExecution.Abstractions;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes;

public sealed class TemplateManager : ITemplateManager
{
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IExecutionEnvironmentDataProvider _executionEnvironmentDataProvider;
    private readonly IEnvironmentConfiguration _environmentConfiguration;
    private readonly IKubernetesConfiguration _kubernetesConfiguration;
    private readonly IContainerConfig _containerConfig;
    private readonly IContainerNameFactory _containerNameFactory;
    private readonly CancellationTokenContext _scanCancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly string _imagePullSecrets;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Minutes added on top of the scan timeout to form the job timeout.
    /// </summary>
    private const int JobTimeoutIncrement = 5;
    /// <summary>
    /// Scan timeout in seconds, used when the scan arguments give zero.
    /// </summary>
    private const int DefaultTimeout = 8100; // 135 minutes

    public TemplateManager(ISourceResolverConfiguration sourceResolverConfiguration,
        IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
        ICancellationTokenProvider cancellationTokenProvider,
        IEnvironmentConfiguration environmentConfiguration,
        IKubernetesConfiguration kubernetesConfiguration,
        IContainerConfig containerConfig,
        IContainerNameFactory containerNameFactory,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        // Produces an inline YAML flow list holding the trimmed secret name. When no secret is
        // configured it is empty, so the {ImagePullSecrets} placeholder simply disappears.
        _imagePullSecrets = string.IsNullOrEmpty(kubernetesConfiguration.ImagePullSecret)
            ? string.Empty
            : "imagePullSecrets: [ {name: " + kubernetesConfiguration.ImagePullSecret.Trim() + "} ]";
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _executionEnvironmentDataProvider = executionEnvironmentDataProvider;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _environmentConfiguration = environmentConfiguration;
        _kubernetesConfiguration = kubernetesConfiguration;
        _containerConfig = containerConfig;
        _containerNameFactory = containerNameFactory;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath, string parameters)
    {
        try
        {
            // The template is read fresh on each call. StringBuilder.Replace replaces every
            // occurrence in place and returns the same builder.
            StringBuilder sandboxTemplate = await ReadTemplateAsync("Resources.sandboxTemplate.yaml");

            // Environments are processed one after another, and each reads its own copy of the
            // container template.
            var packageManagers = await CreatePackageManagersSection(executionEnvironments,
                async env =>
                {
                    return await CreatePackageManagerContainer(env);
                });

            sandboxTemplate = sandboxTemplate.Replace("{PackageManagers}", packageManagers);

            var environmentVariables = CreateEnvironmentVariablesSection();

            sandboxTemplate = sandboxTemplate.Replace("{EnvironmentVariables}", environmentVariables);

            // Zero means no scan timeout was given. The job timeout then comes from the default
            // plus 5 minutes: 8100 + 300 = 8400. A scan timeout of 3600 becomes 3900.
            var timeoutInSeconds = _scanArguments.ScanTimeoutInSeconds != 0
                ? _scanArguments.ScanTimeoutInSeconds
                : DefaultTimeout;

            timeoutInSeconds = (int)TimeSpan.FromSeconds(timeoutInSeconds)
                .Add(TimeSpan.FromMinutes(JobTimeoutIncrement))
                .TotalSeconds;

            // The pod name is the release prefix, then the fixed stem, then the execution ID. It
            // is also the value returned to the caller.
            var podName = ContainerInitializer.ReleaseName + "source-resolver-sandbox-" +
                          _scanArguments.InternalExecutionId;

            sandboxTemplate = sandboxTemplate.Replace("{PodName}", podName);
            sandboxTemplate = sandboxTemplate.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
            sandboxTemplate = sandboxTemplate.Replace("{MainContainerName}", MainContainerName);
            sandboxTemplate = sandboxTemplate.Replace("{ImagePullSecrets}", _imagePullSecrets);
            sandboxTemplate = sandboxTemplate.Replace("{ScanTimeoutInSeconds}", timeoutInSeconds.ToString());
            sandboxTemplate = sandboxTemplate.Replace("{TerminationGracePeriodSeconds}", _sourceResolverConfiguration.SandboxShutdownDelayInSeconds.ToString());
            // The caller's parameters are inserted verbatim.
            sandboxTemplate = sandboxTemplate.Replace("{SandboxParameters}", parameters);

            sandboxTemplate = sandboxTemplate.Replace("{Namespace}", ContainerInitializer.Namespace);
            sandboxTemplate = sandboxTemplate.Replace("{ContainerImage}", ContainerInitializer.Image);
            sandboxTemplate = sandboxTemplate.Replace("{ServiceAccount}", ContainerInitializer.ServiceAccount);
            sandboxTemplate = sandboxTemplate.Replace("{ServiceAccountName}", ContainerInitializer.ServiceAccountName);

            // scanned code
            var sharedVolumeName = "scan-" + _scanArguments.InternalExecutionId;
            // The volume is an emptyDir named after the execution ID. The same name fills
            // {SharedVolumeName} so that mounts can refer to it.
            sandboxTemplate = sandboxTemplate.Replace("{SharedVolumes}", CreateEmptyDirSharedVolumes(sharedVolumeName));
            sandboxTemplate = sandboxTemplate.Replace("{SharedVolumeName}", sharedVolumeName);


            sandboxTemplate = sandboxTemplate.Replace("{NodeScheduling}", CreateNodeScheduling());

            // The placeholder is replaced in both branches, so no {CertManager} token is ever left
            // in the output.
            if (_containerConfig.CertManagerEnabled)
            {
                var certManager = CreateCertManagerVolume();
                sandboxTemplate = sandboxTemplate.Replace("{CertManager}", certManager);
            }
            else
            {
                sandboxTemplate = sandboxTemplate.Replace("{CertManager}", string.Empty);
            }

            // Creates the parent directory when the path has one. WriteAllTextAsync then
            // overwrites any existing file.
            _fileSystem.FileInfo.New(templateFilePath).Directory?.Create();
            await _fileSystem.File.WriteAllTextAsync(templateFilePath, sandboxTemplate.ToString(), _scanCancellationToken.ScanCombinedCancellationToken);

            return podName;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to create sandbox template.", ex);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Uses the same release prefix as the pod name.
    /// </summary>
    public string MainContainerName => ContainerInitializer.ReleaseName + "source-resolver";
    public string PackageManagersContainerName => throw new NotImplementedException("Package managers are included in the main sandbox template");
    public bool SecureSandbox => false;

    public Task<string> CreatePackageManagersTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templateFilePath)
    {
        throw new NotImplementedException("Package managers are included in the main sandbox template");
    }

    public async Task<string> CreatePullImagesTemplate(string templateFilePath)
    {
        try
        {
            var pullPackageManagersTemplate = await ReadTemplateAsync("Resources.pullPackageManagersTemplate.yaml");
            // Takes every defined environment except Default and those that do not allocate an
            // environment. In FedRAMP mode it also drops environments not allowed there.
            // DistinctBy keeps only the first environment for each ToString value.
            var environments = Enumeration.GetAll<ExecutionEnvironment>()
                .Where(env => env != ExecutionEnvironment.Default && env.AllocateEnvironment)
                .Where(exe => !_sourceResolverConfiguration.IsFedrampEnvironment || exe.IsAllowedInFedRamp)
                .DistinctBy(x => x.ToString());

            var packageManagers = await CreatePackageManagersSection(environments,
                async env =>
                {
                    // Passes "infinity" as the sleep time instead of the default "1".
                    return await CreatePackageManagerPull(env, "infinity");
                });

            var deploymentName = ContainerInitializer.ReleaseName + "source-resolver-package-managers";

            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{Namespace}", ContainerInitializer.Namespace);
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{PodName}", deploymentName);
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{ServiceAccount}", ContainerInitializer.ServiceAccount);
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{ServiceAccountName}", ContainerInitializer.ServiceAccountName);
            // Runs MinimumNodes replicas when dependency resolution is enabled, and zero
            // otherwise.
            var replicas = _sourceResolverConfiguration.IsDependencyResolutionEnabled ? _kubernetesConfiguration.MinimumNodes : 0;
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{Replicas}", replicas.ToString());
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{PackageManagers}", packageManagers);
            pullPackageManagersTemplate = pullPackageManagersTemplate.Replace("{ImagePullSecrets}", _imagePullSecrets);

            _fileSystem.FileInfo.New(templateFilePath).Directory?.Create();
            await _fileSystem.File.WriteAllTextAsync(templateFilePath, pullPackageManagersTemplate.ToString(), _scanCancellationToken.ScanCombinedCancellationToken);

            return deploymentName;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to create package managers template.", ex);
            throw;
        }
    }

    /// <summary>
    /// The leading newline makes the first container start on its own line after the placeholder.
    /// Each fragment, including every one of its lines, is indented 8 spaces.
    /// </summary>
    private async Task<string> CreatePackageManagersSection(IEnumerable<ExecutionEnvironment> executionEnvironments, Func<ExecutionEnvironment, Task<string>> factory)
    {
        StringBuilder packageManagers = new StringBuilder();
        packageManagers.AppendLine();
        foreach (var executionEnvironment in executionEnvironments)
        {
            var packageManagerText = await factory(executionEnvironment);
            AppendIndentString(packageManagers, packageManagerText, 8);
        }

        return packageManagers.ToString();
    }

    /// <summary>
    /// The container name here depends on the environment only, unlike
    /// CreatePackageManagerContainer, which also uses the release name and execution ID.
    /// </summary>
    private async Task<string> CreatePackageManagerPull(ExecutionEnvironment executionEnvironment, string sleepTime = "1")
    {
        var template = await ReadTemplateAsync("Resources.packageManagerPull.yaml");
        var packageManagerContainerName = _containerNameFactory.GetContainerName(executionEnvironment);
        var image = _executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment);

        return template
            .Replace("{ContainerImage}", image)
            .Replace("{ContainerName}", packageManagerContainerName)
            .Replace("{SleepTime}", sleepTime)
            .ToString();
    }

    /// <summary>
    /// The first line has no indent because the placeholder's position in the template supplies it.
    /// TrimEnd drops the final newline so the template's own line break follows.
    /// </summary>
    private string CreateEmptyDirSharedVolumes(string volumeName)
    {
        var packageManagers = new StringBuilder();
        AppendIndentString(packageManagers, "- name: " + volumeName, 0);
        AppendIndentString(packageManagers, "emptyDir: {}", 10);

        return packageManagers.ToString().TrimEnd();
    }

    private async Task<string> CreatePackageManagerContainer(ExecutionEnvironment executionEnvironment)
    {
        var template = await ReadTemplateAsync("Resources.packageManagerContainer.yaml");
        // Names include the release name and execution ID, which keeps containers of different
        // scans distinct.
        var packageManagerContainerName = _containerNameFactory.GetContainerName(executionEnvironment, ContainerInitializer.ReleaseName, _scanArguments.InternalExecutionId);
        var image = _executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment);
        var yaml = template
            .Replace("{MemoryRequest}", executionEnvironment.GetMemoryRequest())
            .Replace("{MemoryLimit}", executionEnvironment.GetMemoryLimit())
            .Replace("{CpuRequest}", executionEnvironment.GetCpuRequest())
            .Replace("{ContainerImage}", image)
            .Replace("{ContainerName}", packageManagerContainerName)
            .Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);

        // Resolves to an empty string when cert-manager is disabled or the environment has no CA
        // certificate, so the token never survives.
        var certManager = GetCertManagerVolumeMount(executionEnvironment);
        return yaml.Replace("{CertManager}", certManager)
            .ToString();
    }

    private string GetCertManagerVolumeMount(ExecutionEnvironment executionEnvironment)
    {
        if (!_containerConfig.CertManagerEnabled)
        {
            _logger.Debug("CertManager is disabled");
            return string.Empty;
        }

        var cert = _executionEnvironmentDataProvider.GetCaCertificate(executionEnvironment);
        if (cert == Certificate.Empty)
        {
            _logger.Debug("CertManager is not configured for " + executionEnvironment.Key);
            return string.Empty;
        }

        StringBuilder packageManagers = new StringBuilder();
        AppendIndentString(packageManagers, "- name: ca-certificates", 0);
        // Mounts a single file through subPath. For example, MountPath "/etc/ssl" with CertName
        // "ca.pem" gives mountPath "/etc/ssl/ca.pem" and subPath "ca.pem".
        AppendIndentString(packageManagers, "mountPath: " + cert.MountPath + "/" + cert.CertName, 6);
        AppendIndentString(packageManagers, "subPath: " + cert.CertName, 6);
        AppendIndentString(packageManagers, "readOnly: true", 6);

        // Unlike the other fragments this one is not trimmed, so it keeps its trailing newline.
        return packageManagers.ToString();
    }

    /// <summary>
    /// Adds a toleration for the NoSchedule taint service=sca-source-resolver and requires nodes
    /// labelled with that service value. The increasing indents create the YAML nesting under the
    /// placeholder's own column.
    /// </summary>
    private static string CreateNodeScheduling()
    {
        StringBuilder packageManagers = new StringBuilder();
        AppendIndentString(packageManagers, "tolerations:", 0);
        AppendIndentString(packageManagers, "- key: service", 8);
        AppendIndentString(packageManagers, "value: \"sca-source-resolver\"", 10);
        AppendIndentString(packageManagers, "operator: Equal", 10);
        AppendIndentString(packageManagers, "effect: NoSchedule", 10);
        AppendIndentString(packageManagers, "affinity:", 6);
        AppendIndentString(packageManagers, "nodeAffinity:", 8);
        AppendIndentString(packageManagers, "requiredDuringSchedulingIgnoredDuringExecution:", 10);
        AppendIndentString(packageManagers, "nodeSelectorTerms:", 12);
        AppendIndentString(packageManagers, "- matchExpressions:", 14);
        AppendIndentString(packageManagers, "- key: \"service\"", 18);
        AppendIndentString(packageManagers, "operator: In", 20);
        AppendIndentString(packageManagers, "values:", 20);
        AppendIndentString(packageManagers, "- \"sca-source-resolver\"", 22);

        return packageManagers.ToString().TrimEnd();
    }


    /// <summary>
    /// Its name, ca-certificates, matches the volume mount added to each package manager container.
    /// The configMap projects two keys, one OpenSSL and one Java, onto the configured file names
    /// with mode 0644. Because optional is false, the pod needs the config map to exist.
    /// </summary>
    private string CreateCertManagerVolume()
    {
        StringBuilder packageManagers = new StringBuilder();
        AppendIndentString(packageManagers, "- name: ca-certificates", 0);
        AppendIndentString(packageManagers, "configMap:", 10);
        AppendIndentString(packageManagers, "name: " + _containerConfig.CertManagerConfigMapName, 12);
        AppendIndentString(packageManagers, "defaultMode: 0644", 12);
        AppendIndentString(packageManagers, "optional: false", 12);
        AppendIndentString(packageManagers, "items:", 12);
        AppendIndentString(packageManagers, "- key: " + _containerConfig.CertManagerOpenSslKeyName, 14);
        AppendIndentString(packageManagers, "path: " + _containerConfig.CertManagerOpenSslCertName, 16);
        AppendIndentString(packageManagers, "- key: " + _containerConfig.CertManagerJavaKeyName, 14);
        AppendIndentString(packageManagers, "path: " + _containerConfig.CertManagerJavaCertName, 16);

        return packageManagers.ToString();
    }

    private async Task<StringBuilder> ReadTemplateAsync(string resourceName)
    {
        // The resource name is resolved relative to TemplateManager. Both the stream and the
        // reader are disposed when the method returns.
        await using var workflowFile = new EmbeddedResourceKey<TemplateManager>(resourceName).OpenResourceStream();
        using var reader = new StreamReader(workflowFile);

        var container = await reader.ReadToEndAsync(_scanCancellationToken.ScanCombinedCancellationToken);

        return new StringBuilder(container);
    }

    /// <summary>
    /// Splits the input into lines and prefixes each line with the given number of spaces, so a
    /// multi-line template shifts as a block. Every line ends with a newline, and empty input
    /// appends nothing.
    /// </summary>
    private static void AppendIndentString(StringBuilder packageManagers, string input, int spaces)
    {
        using var reader = new StringReader(input);
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            packageManagers.Append(new string(' ', spaces));
            packageManagers.AppendLine(line);
        }
    }

    /// <summary>
    /// Reads the runtime type's public properties and skips null or empty values. For example, a
    /// property LogLevel holding "Debug" becomes "- name: LOGLEVEL" at 12 spaces and value: "Debug"
    /// at 14.
    /// </summary>
    private string CreateEnvironmentVariablesSection()
    {
        StringBuilder environmentVariables = new StringBuilder();

        environmentVariables.AppendLine("env:");
        PropertyInfo[] properties = _environmentConfiguration.GetType().GetProperties();
        foreach (PropertyInfo prop in properties)
        {
            var value = prop.GetValue(_environmentConfiguration)?.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                var row = "- name: " + prop.Name.Trim().ToUpper();
                AppendIndentString(environmentVariables, row, 12);

                row = "value: \"" + value + "\"";
                AppendIndentString(environmentVariables, row, 14);
            }
        }

        // SERVICENAME is always added after the configuration properties, whatever they contain.
        string row2 = "- name: SERVICENAME";
        AppendIndentString(environmentVariables, row2, 12);
        row2 = "value: \"SourceResolverSandbox\"";
        AppendIndentString(environmentVariables, row2, 14);
        // TrimEnd removes the last newline so the template's own line break follows the section.
        return environmentVariables.ToString().TrimEnd();
    }
}
