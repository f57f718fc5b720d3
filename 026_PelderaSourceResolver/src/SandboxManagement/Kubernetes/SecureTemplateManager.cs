/*
 * Builds Kubernetes YAML manifests for a scan sandbox by loading embedded YAML templates, filling
 * their brace-delimited placeholders and writing the result to a path the caller gives. The three
 * public methods produce the sandbox pod, a per-scan package managers workload with one container
 * per execution environment, and a pull workload listing every allocatable package manager image.
 * Each public method returns the name that its manifest uses. They share ReadTemplateAsync for
 * loading, ScanTimeout for the timeout value, and AppendIndentString, which indents generated
 * fragments to the right YAML depth. Scan arguments, the cancellation token and the image pull
 * secret line are fixed when the instance is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes
{
    /// <summary>
    /// Produces YAML by plain text substitution rather than by building objects, so every generated
    /// fragment has to carry its own indentation and line breaks.
    /// </summary>
    public sealed class SecureTemplateManager : ITemplateManager
    {
        private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
        private readonly IExecutionEnvironmentDataProvider _executionEnvironmentDataProvider;
        private readonly IEnvironmentConfiguration _environmentConfiguration;
        private readonly IKubernetesConfiguration _kubernetesConfiguration;
        private readonly IContainerConfig _containerConfig;
        private readonly CommandExecution.Abstractions.IContainerNameFactory _containerNameFactory;
        /// <summary>
        /// Resolved once in the constructor; its combined token cancels template reading and file
        /// writing for the current scan.
        /// </summary>
        private readonly CancellationTokenContext _scanCancellationToken;
        /// <summary>
        /// Captured once, so the execution id and timeout in every template come from the scan
        /// arguments available at construction time.
        /// </summary>
        private readonly IScanArguments _scanArguments;
        /// <summary>
        /// Holds either the complete imagePullSecrets line or an empty string, so
        /// {ImagePullSecrets} is simply removed when no secret is configured.
        /// </summary>
        private readonly string _imagePullSecrets;
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Minutes that ScanTimeout adds on top of the scan timeout.
        /// </summary>
        private const int JobTimeoutIncrement = 5;
        private const int DefaultTimeout = 8100; // 2 hours and 15 minutes

        public SecureTemplateManager(
            ISourceResolverConfiguration sourceResolverConfiguration,
            IExecutionEnvironmentDataProvider executionEnvironmentDataProvider,
            ICancellationTokenProvider cancellationTokenProvider,
            IEnvironmentConfiguration environmentConfiguration,
            IKubernetesConfiguration kubernetesConfiguration,
            IContainerConfig containerConfig,
            CommandExecution.Abstractions.IContainerNameFactory containerNameFactory,
            IScanArgumentsProvider scanArgumentsProvider,
            IFileSystem fileSystem,
            IExtendedLogger logger)
        {
            // Doubled braces in the interpolated string emit literal braces, so a secret named
            // regcred becomes imagePullSecrets: [ {name: regcred} ] in flow-style YAML;
            // surrounding whitespace in the configured name is trimmed.
            var imagePullSecret = kubernetesConfiguration.ImagePullSecret;
            _imagePullSecrets = string.IsNullOrEmpty(imagePullSecret) ? 
                string.Empty : $"imagePullSecrets: [ {{name: {imagePullSecret.Trim()}}} ]";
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

        /// <summary>
        /// Carries no execution id, so it is the same for every scan of a release, unlike
        /// PackageManagersContainerName.
        /// </summary>
        public string MainContainerName => $"{CommandExecution.Container.ContainerManagement.ContainerInitializer.ReleaseName}source-resolver";
        
        /// <summary>
        /// Built from the release name and the execution id, so each scan gets its own package
        /// managers workload name.
        /// </summary>
        public string PackageManagersContainerName => $"{CommandExecution.Container.ContainerManagement.ContainerInitializer.ReleaseName}package-managers-{_scanArguments.InternalExecutionId}";

        public bool SecureSandbox => true;

        /// <summary>
        /// Fills the sandbox pod template, writes it to templateFilePath and returns the pod name
        /// so the caller can refer to the pod. Any exception is logged and rethrown unchanged.
        /// </summary>
        public async Task<string> CreateSandboxTemplate(
            IEnumerable<ExecutionEnvironment> executionEnvironments,
            string templateFilePath,
            string parameters)
        {
            try
            {
                // StringBuilder.Replace edits the builder in place, replaces every occurrence and
                // returns the same instance, so each reassignment below keeps working on one
                // buffer.
                var template = await ReadTemplateAsync("Resources.sandboxTemplate.yaml");
                // The sandbox pod gets no package manager containers and no node scheduling rules,
                // so these placeholders are cleared rather than filled.
                template = template.Replace("{PackageManagers}", string.Empty);
                template = template.Replace("{SharedVolumes}", CreateSharedVolumes());
                template = template.Replace("{SharedVolumeName}", _kubernetesConfiguration.SharedVolumeClaimName);
                template = template.Replace("{NodeScheduling}", string.Empty);
                var environmentVariables = CreateEnvironmentVariablesSection();
                template = template.Replace("{EnvironmentVariables}", environmentVariables);
                var timeout = ScanTimeout();

                // Including the execution id keeps pod names distinct between scans of the same
                // release.
                var podName =
                    $"{CommandExecution.Container.ContainerManagement.ContainerInitializer.ReleaseName}source-resolver-sandbox-{_scanArguments.InternalExecutionId}"; 
                template = template.Replace("{PodName}", podName);
                template = template.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
                template = template.Replace("{MainContainerName}", MainContainerName);
                template = template.Replace("{ImagePullSecrets}", _imagePullSecrets);
                template = template.Replace("{ScanTimeoutInSeconds}", timeout.ToString());
                template = template.Replace("{TerminationGracePeriodSeconds}", _sourceResolverConfiguration.SandboxShutdownDelayInSeconds.ToString());
                // Parameters are inserted before the remaining placeholders, so any of those
                // placeholder tokens appearing inside the parameters text would be filled as well.
                template = template.Replace("{SandboxParameters}", parameters);
                template = template.Replace("{Namespace}", CommandExecution.Container.ContainerManagement.ContainerInitializer.Namespace);
                template = template.Replace("{ContainerImage}", CommandExecution.Container.ContainerManagement.ContainerInitializer.Image);
                template = template.Replace("{ServiceAccount}", CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccount);
                template = template.Replace("{ServiceAccountName}", CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccountName);

                // The ca-certificates volume is declared only when cert-manager is enabled;
                // otherwise the placeholder is emptied so that no volume entry remains.
                if (_containerConfig.CertManagerEnabled)
                {
                    template = template.Replace("{CertManager}", CreateCertManagerVolume());
                }
                else
                {
                    template = template.Replace("{CertManager}", string.Empty);
                }

                // Creates the parent directory first so the write does not fail on a missing
                // folder; Directory is null only for a root path, and then nothing is created.
                _fileSystem.FileInfo.New(templateFilePath).Directory?.Create();
                var templateContent = template.ToString();
                
                _logger.Debug($"Using secure sandbox template {templateContent}");
                // Uses the scan's combined token, so a cancelled scan stops the write and the
                // exception reaches the catch block.
                await _fileSystem.File.WriteAllTextAsync(
                    templateFilePath, 
                    templateContent,
                    _scanCancellationToken.ScanCombinedCancellationToken);

                return podName;
            }
            catch (Exception e)
            {   
                // The bare throw rethrows the original exception with its stack trace after
                // logging.
                _logger.Error("Failed to create secure sandbox template.", e);
                throw;
            }
        }

        /// <summary>
        /// Builds the per-scan workload that runs one package manager container for each given
        /// environment, in enumeration order, and returns the per-scan workload name.
        /// </summary>
        public async Task<string> CreatePackageManagersTemplate(
            IEnumerable<ExecutionEnvironment> executionEnvironments,
            string templateFilePath)
        {
            try
            {
                var packageManagersTemplate =
                    await ReadTemplateAsync("Resources.packageManagersTemplate.yaml");

                var timeout = ScanTimeout();
                // Container names from CreatePackageManagerContainer include the release name and
                // the execution id, so containers from different scans do not share names.
                var packageManagersSection =
                    await CreatePackageManagersSection(
                        executionEnvironments,
                        async env => await CreatePackageManagerContainer(env));
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{PackageManagers}", packageManagersSection);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{PackageManagersName}", PackageManagersContainerName);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{SharedVolumes}", CreateSharedVolumes());
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{SharedVolumeName}", _kubernetesConfiguration.SharedVolumeClaimName);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{ScanTimeoutInSeconds}", timeout.ToString());
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{TerminationGracePeriodSeconds}",
                        _sourceResolverConfiguration.SandboxShutdownDelayInSeconds.ToString());
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{PackageManagersNamespace}",
                        _containerConfig.PackageManagersNamespace);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{ServiceAccount}",
                        CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccount);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{ServiceAccountName}",
                        CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccountName);
                packageManagersTemplate =
                    packageManagersTemplate.Replace("{ImagePullSecrets}", _imagePullSecrets);

                _fileSystem.FileInfo.New(templateFilePath).Directory?.Create();
                var templateContent = packageManagersTemplate.ToString();
                
                _logger.Debug($"Using secure package managers template {templateContent}");
                await _fileSystem.File.WriteAllTextAsync(
                    templateFilePath, 
                    templateContent,
                    _scanCancellationToken.ScanCombinedCancellationToken);

                return PackageManagersContainerName;
            }
            catch (Exception e)
            {   
                _logger.Error("Failed to create secure package managers template.", e);
                throw;
            }
        }

        /// <summary>
        /// Builds a workload with one long-running container per package manager image, so
        /// Kubernetes has to pull every such image wherever a replica is scheduled; returns the
        /// deployment name.
        /// </summary>
        public async Task<string> CreatePullImagesTemplate(string templateFilePath)
        {
            try
            {
                var pullPackageManagersTemplate =
                    await ReadTemplateAsync("Resources.pullPackageManagersTemplate.yaml");

                // Keeps every known execution environment except Default and those without
                // AllocateEnvironment; DistinctBy keeps only the first environment for each string
                // form.
                var executionEnvironments = Enumeration.GetAll<ExecutionEnvironment>()
                    .Where(env => env != ExecutionEnvironment.Default && env.AllocateEnvironment)
                    .DistinctBy(x => x.ToString());

                var packageManagersSection = await CreatePackageManagersSection(
                    executionEnvironments,
                    async env => await CreatePackageManagerPull(env, sleepTime: "infinity"));

                // Carries no execution id, so the pull deployment has the same name for every scan
                // of a release.
                var deploymentName =
                    $"{CommandExecution.Container.ContainerManagement.ContainerInitializer.ReleaseName}source-resolver-package-managers";

                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{Namespace}",
                        CommandExecution.Container.ContainerManagement.ContainerInitializer.Namespace);
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{PodName}", deploymentName);
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{ServiceAccount}",
                        CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccount);
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{ServiceAccountName}",
                        CommandExecution.Container.ContainerManagement.ContainerInitializer.ServiceAccountName);
                // With dependency resolution disabled the manifest is still written but asks for
                // zero replicas, so no pods run; otherwise it asks for MinimumNodes replicas.
                var numberOfReplicas =
                    _sourceResolverConfiguration.IsDependencyResolutionEnabled ? _kubernetesConfiguration.MinimumNodes : 0;
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{Replicas}", numberOfReplicas.ToString());
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{PackageManagers}", packageManagersSection);
                pullPackageManagersTemplate =
                    pullPackageManagersTemplate.Replace("{ImagePullSecrets}", _imagePullSecrets);

                _fileSystem.FileInfo.New(templateFilePath).Directory?.Create();
                
                await _fileSystem.File.WriteAllTextAsync(
                    templateFilePath, 
                    pullPackageManagersTemplate.ToString(),
                    _scanCancellationToken.ScanCombinedCancellationToken);

                return deploymentName;
            }
            catch (Exception e)
            {   
                _logger.Error("Failed to create pull images template.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns the scan timeout in seconds plus a five-minute margin; a ScanTimeoutInSeconds of
        /// 0 means unset and falls back to DefaultTimeout. For example, 0 gives 8100 + 300 = 8400,
        /// and 3600 gives 3900.
        /// </summary>
        private int ScanTimeout()
        {
            var timeOut = TimeSpan.FromSeconds(_scanArguments.ScanTimeoutInSeconds == 0 ? DefaultTimeout : _scanArguments.ScanTimeoutInSeconds)
                .Add(TimeSpan.FromMinutes(JobTimeoutIncrement));

            // Every input is in whole seconds or minutes, so the cast loses no fraction.
            return (int)timeOut.TotalSeconds; 
        }

        /// <summary>
        /// Awaits the factory for one environment at a time, so fragments appear in enumeration
        /// order, and indents every fragment line by eight spaces.
        /// </summary>
        private async Task<string> CreatePackageManagersSection(
            IEnumerable<ExecutionEnvironment> executionEnvironments,
            Func<ExecutionEnvironment, Task<string>> factory)
        {
            var packageManagers = new StringBuilder();
            // The leading newline puts the first container on its own line after the placeholder;
            // with no environments the section is only that newline.
            packageManagers.AppendLine(string.Empty);
            foreach (var executionEnvironment in executionEnvironments)
            {
                var section = await factory(executionEnvironment);
                AppendIndentString(packageManagers, section, 8);
            }

            return packageManagers.ToString();
        }

        /// <summary>
        /// Fills one pull container fragment with the environment's image and a container name that
        /// does not depend on the scan.
        /// </summary>
        private async Task<string> CreatePackageManagerPull(
            ExecutionEnvironment executionEnvironment,
            string sleepTime)
        {
            var packageManager = await ReadTemplateAsync("Resources.packageManagerPull.yaml");
            var containerName = _containerNameFactory.GetContainerName(executionEnvironment);
            var containerImage = _executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment);

            return packageManager
                .Replace("{ContainerImage}", containerImage)
                .Replace("{ContainerName}", containerName)
                .Replace("{SleepTime}", sleepTime)
                .ToString();
        }

        /// <summary>
        /// The first line has no leading spaces, so its column comes from where {SharedVolumes}
        /// stands in the template; the next lines use fixed indents of 10 and 12. The volume and
        /// its claim both take the configured claim name.
        /// </summary>
        private string CreateSharedVolumes()
        {
            var stringBuilder = new StringBuilder();

            var sharedVolumeName = _kubernetesConfiguration.SharedVolumeClaimName;
            
            AppendIndentString(stringBuilder, $"- name: {sharedVolumeName}", 0);
            AppendIndentString(stringBuilder, $"persistentVolumeClaim:", 10);
            AppendIndentString(stringBuilder, $"claimName: {sharedVolumeName}", 12);

            // TrimEnd drops the final newline, so the text that followed the placeholder stays on
            // the same line.
            return stringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Fills one container fragment for the per-scan workload with name, image, resource
        /// figures from the environment and an optional certificate mount.
        /// </summary>
        private async Task<string> CreatePackageManagerContainer(ExecutionEnvironment executionEnvironment)
        {
            var packageManager = await ReadTemplateAsync("Resources.packageManagerContainer.yaml");
            var containerName = _containerNameFactory.GetContainerName(executionEnvironment, 
                CommandExecution.Container.ContainerManagement.ContainerInitializer.ReleaseName, 
                _scanArguments.InternalExecutionId);
            var containerImage = _executionEnvironmentDataProvider.GetPackageManagerImage(executionEnvironment);

            // In the Development environment, the CPU and memory requests become 0, so the
            // container reserves no node capacity, while the memory limit below still applies.
            if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == "Development")
            {
                packageManager = packageManager.Replace("{MemoryRequest}", "0");
                packageManager = packageManager.Replace("{CpuRequest}", "0");
            }
            else
            {
                packageManager = packageManager.Replace("{MemoryRequest}", executionEnvironment.GetMemoryRequest());
                packageManager = packageManager.Replace("{CpuRequest}", executionEnvironment.GetCpuRequest());
            }
            
            packageManager = packageManager.Replace("{MemoryLimit}", executionEnvironment.GetMemoryLimit());
            packageManager = packageManager.Replace("{ContainerImage}", containerImage);
            packageManager = packageManager.Replace("{ContainerName}", containerName);
            packageManager = packageManager.Replace("{InternalExecutionId}", _scanArguments.InternalExecutionId);
            
            var certManagerVolumeMount = GetCertManagerVolumeMount(executionEnvironment);
            // An empty mount string removes the placeholder, leaving the container without a
            // certificate mount.
            packageManager = packageManager.Replace("{CertManager}", certManagerVolumeMount);
            
            return packageManager.ToString();
        }
        
        /// <summary>
        /// Produces a mount for the ca-certificates volume that CreateCertManagerVolume declares;
        /// the two names must match for Kubernetes to connect them.
        /// </summary>
        private string GetCertManagerVolumeMount(ExecutionEnvironment executionEnvironment)
        {
            if (!_containerConfig.CertManagerEnabled)
            {
                // No CertManager/no certificate defined
                _logger.Debug("CertManager is disabled");
                return string.Empty;
            }
            
            var caCertificate = _executionEnvironmentDataProvider.GetCaCertificate(executionEnvironment);
            if (caCertificate == Certificate.Empty)
            {
                _logger.Debug($"CertManager is not configured for {executionEnvironment.Key}");
                // No cert manager configured for this execution environment
                return string.Empty;
            }
            
            var stringBuilder = new StringBuilder();
            
            AppendIndentString(stringBuilder, "- name: ca-certificates", 0);
            // subPath selects that single file from the volume, so the rest of the target
            // directory stays visible; for example, MountPath /etc/ssl/certs with CertName ca.pem
            // mounts only /etc/ssl/certs/ca.pem.
            AppendIndentString(stringBuilder, $"mountPath: {caCertificate.MountPath}/{caCertificate.CertName}", 6);
            AppendIndentString(stringBuilder, $"subPath: {caCertificate.CertName}", 6);
            AppendIndentString(stringBuilder, "readOnly: true", 6);

            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Declares the ca-certificates volume from the configured config map and projects two
        /// keys, one for OpenSSL and one for Java, to their configured file names. Mode 0644 makes
        /// the files readable by all and writable only by the owner, and optional: false stops the
        /// pod from starting if the config map is missing.
        /// </summary>
        private string CreateCertManagerVolume()
        {
            var stringBuilder = new StringBuilder();
            
            AppendIndentString(stringBuilder, "- name: ca-certificates", 0);
            AppendIndentString(stringBuilder, "configMap:", 10);
            AppendIndentString(stringBuilder, $"name: {_containerConfig.CertManagerConfigMapName}", 12);
            AppendIndentString(stringBuilder, $"defaultMode: 0644", 12);
            AppendIndentString(stringBuilder, $"optional: false", 12);
            AppendIndentString(stringBuilder, $"items:", 12);
            
            AppendIndentString(stringBuilder, $"- key: {_containerConfig.CertManagerOpenSslKeyName}", 14);
            AppendIndentString(stringBuilder, $"path: {_containerConfig.CertManagerOpenSslCertName}", 16);
            AppendIndentString(stringBuilder, $"- key: {_containerConfig.CertManagerJavaKeyName}", 14);
            AppendIndentString(stringBuilder, $"path: {_containerConfig.CertManagerJavaCertName}", 16);
            
            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Turns each public property of the configuration's runtime type into an environment
        /// variable named after the upper-cased property, with its ToString value in double quotes,
        /// and skips null or empty values. For example, a property LogLevel with value Debug yields
        /// - name: LOGLEVEL at 12 spaces and value: "Debug" at 14 spaces.
        /// </summary>
        private string CreateEnvironmentVariablesSection()
        {
            var stringBuilder = new StringBuilder();
            // env: has no indent, so its column comes from where the placeholder stands in the
            // sandbox template.
            stringBuilder.AppendLine("env:");
            foreach (var property in _environmentConfiguration.GetType().GetProperties())
            {
                var value = property.GetValue(_environmentConfiguration)?.ToString();
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }
                
                var envVarString = $"- name: {property.Name.Trim().ToUpper()}";
                AppendIndentString(stringBuilder, envVarString, 12);
                envVarString = $"value: \"{value}\"";
                AppendIndentString(stringBuilder, envVarString, 14);
            }

            // SERVICENAME is always appended last, after any configured variables.
            var serviceNameEnvVar = $"- name: SERVICENAME";
            AppendIndentString(stringBuilder, serviceNameEnvVar, 12);
            serviceNameEnvVar = $"value: \"SourceResolverSandbox\"";
            AppendIndentString(stringBuilder, serviceNameEnvVar, 14);

            return stringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Loads an embedded resource keyed by this class and returns it as a StringBuilder so
        /// callers can replace placeholders in place; reading follows the scan's cancellation
        /// token, and the stream and reader are disposed on return.
        /// </summary>
        private async Task<StringBuilder> ReadTemplateAsync(string resourceName)
        {
            await using var workflowFile = EmbeddedResourceExtensions.OpenResourceStream(
                new EmbeddedResourceKey<SecureTemplateManager>(resourceName));
            using var reader = new StreamReader(workflowFile);
            var template = 
                await reader.ReadToEndAsync(_scanCancellationToken.ScanCombinedCancellationToken);
            return new StringBuilder(template);
        }

        /// <summary>
        /// Appends every line of input with the given number of leading spaces and a newline,
        /// turning any line ending into Environment.NewLine; empty input appends nothing. For
        /// example, "a\nb" with 8 yields eight spaces then a, and eight spaces then b, each on its
        /// own line.
        /// </summary>
        private static void AppendIndentString(StringBuilder sb, string input, int spaces)
        {
            using (var reader = new StringReader(input))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    sb.Append(new string(' ', spaces));
                    sb.AppendLine(line);
                }
            }
        }
    }
}
