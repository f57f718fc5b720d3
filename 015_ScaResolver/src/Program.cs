/*
 * Runs the command-line scan tool end to end: it parses arguments and a configuration file into a
 * ScaResolverConfiguration, builds an Autofac container whose registrations depend on the
 * execution mode, then dispatches to an offline, upload or online scan. The online and upload
 * paths share RunCloudLogic, which prints results, downloads reports and then decides on
 * build-breaking exit codes; the offline path only prints results. Every failure becomes a process
 * exit code through BypassExitCode, which can force that code to 0. State is shared through static
 * fields: the logger exists only after the container is built, and the version info only after
 * LogToolInfo, so LogToolInfo must run before any scan path.
 */
using System.Reflection;
using ScaAppClient;
using ScaResolver;
using ScaResolver.Configuration;
using ScaResolver.Configuration.Sast;
using ScaResolver.ScanExecutor;
using ScaResolver.Utils;
using ScaResolver.Versioning;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.ReportExporter;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaResolver.Exceptions;
using ScaAppClient.Exceptions;
using ScaResolver.CommandLine;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.ScanExecutor.Sast;
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using CommandLine;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Formatters;
using Peldera.Logging.Logger;
using Peldera.Logging.Registration;
using Peldera.MicroserviceCommunication.Registration;
using Peldera.SastCorrelationInfra;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.ScaResolver;
using Peldera.SourceResolver.TempFolderManagement;
using Microsoft.Extensions.DependencyInjection;
using ImageResolver;
using ScaResolver.Configuration.SourceResolver;
using ScaAppClient.ServiceClients.CxOneProjects;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using YamlDotNet.Serialization;

namespace ScaResolver;

public static class Program
{
	/// <summary>
	/// Stays null until Main resolves it from the container, so code that can run earlier, such as
	/// BypassExitCode after a parse failure, calls it through the null-conditional operator.
	/// </summary>
	private static IExtendedLogger? _logger;

	/// <summary>
	/// Filled by LogToolInfo; RunOnlineLogic, RunUploadLogic and GenerateScanArguments dereference
	/// its Version, so all three depend on LogToolInfo having run first.
	/// </summary>
	private static ScaResolverVersionInfo? _scaResolverVersionInfo;

	/// <summary>
	/// Created first in Main because both the configuration provider and LogToolInfo use it.
	/// </summary>
	private static IScaResolverVersionInfoProvider? _scaResolverVersionInfoProvider;

	public static void Main(string[] args)
	{
		_scaResolverVersionInfoProvider = new ScaResolverVersionInfoProvider();
		CliConfigurationProvider cliConfigurationProvider = new CliConfigurationProvider(new ConfigurationLoader(), new CommandLineArgumentsProcessor(), _scaResolverVersionInfoProvider);
		ScaResolverConfiguration scaResolverConfiguration = null;
		string invalidConfigurationParseMessage = "";
		try
		{
			// Parse errors that don't throw are kept in Errors and logged later, once the
			// container has created the logger; a thrown OperationCanceledException or
			// ArgumentException ends the process in the catches below.
			scaResolverConfiguration = cliConfigurationProvider.GenerateExecutionOptions(args, null);
			if (scaResolverConfiguration.Errors != null)
			{
				invalidConfigurationParseMessage = scaResolverConfiguration.Errors;
			}
		}
		catch (OperationCanceledException)
		{
			// The configuration is still null when this runs, so BypassExitCode sees no bypass
			// setting and exits with 5.
			BypassExitCode(scaResolverConfiguration, 5);
			return;
		}
		catch (ArgumentException ex2)
		{
			Console.WriteLine(ex2.Message);
			BypassExitCode(scaResolverConfiguration, 5);
			return;
		}
		// The container is built from the parsed configuration because its log directory, project
		// name and mode decide the registrations, so the logger cannot be resolved before this
		// point.
		ILifetimeScope container = CreateContainer(scaResolverConfiguration, scaResolverConfiguration.Mode);
		_logger = container.Resolve<IExtendedLogger>();
		try
		{
			// Must run before RunLogic because it sets _scaResolverVersionInfo, which the scan
			// paths read.
			LogToolInfo(args, scaResolverConfiguration);
			LogInvalidConfigurationYaml(cliConfigurationProvider.IsConfigurationValid, invalidConfigurationParseMessage);
			// Exit code 10 goes straight to Environment.Exit rather than through BypassExitCode,
			// so the bypass setting does not apply to it.
			if (!cliConfigurationProvider.IsConfigurationSupported)
			{
				_logger.Error("The configuration file provided is not supported. Please update the configuration file to Yaml format. If using the ini format note that it has been deprecated and not supported since 28 February 2023.");
				Task.Delay(500).Await();
				Environment.Exit(10);
			}
			RunLogic(container, scaResolverConfiguration).Await();
		}
		catch (Exception ex)
		{
			// Anything that escapes RunLogic's own catches ends up here and exits with 4, subject
			// to the bypass setting.
			Console.WriteLine("An unexpected error occured: " + ex.Message);
			_logger?.Debug(ex.StackTrace);
			BypassExitCode(scaResolverConfiguration, 4);
		}
	}

	private static void LogInvalidConfigurationYaml(bool isValidConfiguration, string yamlExceptionMessage)
	{
		if (!isValidConfiguration)
		{
			_logger.Warning("The configuration file provided contains errors. " + yamlExceptionMessage);
		}
	}

	/// <summary>
	/// Exit codes used in this class are 3 for authentication, 4 for a scan or general failure, 5
	/// for argument parsing, 6 for an exceeded severity threshold, 7 for temp folder or forbidden
	/// errors, 8 for a build-breaking policy, and a ScanExecutionException's own ErrorCode. When
	/// the configuration enables bypass, any of these becomes 0 with a warning. Environment.Exit
	/// ends the process, so no code after a call to this method runs in either branch.
	/// </summary>
	private static void BypassExitCode(ScaResolverConfiguration config, int exitCode)
	{
		if (config != null && config.BypassExitCode)
		{
			_logger?.Warning("Exit code overriden!");
			Console.WriteLine("\nExit code overriden!");
			Environment.Exit(0);
		}
		else
		{
			Environment.Exit(exitCode);
		}
	}

	private static async Task RunLogic(ILifetimeScope container, ScaResolverConfiguration opts)
	{
		// C# requires a catch for a derived exception type to come before any catch for its base
		// type, so the general Exception catch must stay last and the order of the others must
		// respect their hierarchy.
		try
		{
			// This switch and CreateContainer both read opts.Mode, which keeps each branch's
			// executor registered: Offline gets only OfflineScanExecutor, and every other mode
			// gets CloudScanExecutor.
			switch (opts.Mode)
			{
			case Verbs.ExecutionMode.Offline:
				await RunOfflineLogic(container, opts);
				break;
			case Verbs.ExecutionMode.Upload:
				await RunUploadLogic(container, opts);
				break;
			// Any mode other than Offline and Upload runs the online scan.
			default:
				await RunOnlineLogic(container, opts);
				break;
			}
		}
		catch (TempFolderCreationException reportException)
		{
			reportException.LogError(_logger);
			BypassExitCode(opts, 7);
		}
		catch (UnexpectedAuthenticationResponseException ex2)
		{
			_logger?.Error("Error while trying to authenticate: " + ex2.Message);
			_logger?.Debug(ex2.StackTrace);
			BypassExitCode(opts, 3);
		}
		catch (AuthenticationFailedException ex)
		{
			_logger?.Error("Error while trying to authenticate: " + ex.Message);
			_logger?.Debug(ex.StackTrace);
			BypassExitCode(opts, 3);
		}
		catch (SsoNotSupportedException ex3)
		{
			_logger?.Error("Error while trying to authenticate " + ex3.Message);
			_logger?.Debug(ex3.StackTrace);
			BypassExitCode(opts, 3);
		}
		catch (ScanExecutionException ex8)
		{
			_logger?.Error(ex8.Message, ex8);
			_logger?.Debug(ex8.StackTrace);
			// The exit code is carried by the exception itself rather than fixed here.
			BypassExitCode(opts, (int)ex8.ErrorCode);
		}
		catch (ForbiddenException ex4)
		{
			_logger?.Error(ex4.Message, ex4);
			_logger?.Debug(ex4.StackTrace);
			BypassExitCode(opts, 7);
		}
		catch (ScaAppClientException ex5)
		{
			_logger?.Error(ex5.Message, ex5);
			_logger?.Debug(ex5.StackTrace);
			BypassExitCode(opts, 4);
		}
		catch (SbomFingerprintResolutionException ex6)
		{
			_logger?.Error(ex6.Message, ex6);
			_logger?.Debug(ex6.StackTrace);
			BypassExitCode(opts, 4);
		}
		catch (Exception ex7)
		{
			_logger?.Error("Scan failed: " + ex7.Message);
			_logger?.Debug(ex7.StackTrace);
			BypassExitCode(opts, 4);
		}
	}

	private static async Task RunOnlineLogic(IComponentContext container, ScaResolverConfiguration opts)
	{
		// Credentials are built before the executor is resolved; CreateAccessControlCredentials
		// chooses between SSO and user/password login.
		AccessControlCredentials credentials = CreateAccessControlCredentials(opts);
		CloudScanExecutor cloudScanExecutor = container.Resolve<CloudScanExecutor>();
		_logger.Info("Starting scan from: " + opts.ScanPath);
		// Unlike the offline and upload paths, the SAST arguments here carry no SastResultPath.
		ScaAppResult runScanResult = await cloudScanExecutor.ScanProjectAsync(opts.ProjectName, opts.ScanPath, GenerateScanArguments(opts), credentials, opts.ScaAppUrl, opts.SaveEvidencePath, opts.DisableEvidenceCloudAnalysis, opts.NoUploadManifest, new SastScanArguments
		{
			SastUserName = opts.SastUserName,
			SastPassword = opts.SastPassword,
			SastServer = opts.SastServer,
			SastProjectId = opts.SastProjectId,
			SastProjectName = opts.SastProjectName
		}, _scaResolverVersionInfo.Version, GeneratePrivateDependencyInfo(opts), opts.ScanTags, opts.BreakOnManifestFailure, opts.ContainersResultPath, opts.EnableContainerScan, opts.ContainersImages);
		// Result handling is shared with upload mode.
		await RunCloudLogic(container, runScanResult, opts);
	}

	private static PrivateDependencyInfo GeneratePrivateDependencyInfo(IMultiSourceConfiguration opts)
	{
		string privateDependencyName = opts.PrivateDependencyName.EnvironmentVariableOrValue();
		string privateDependencyVersion = opts.PrivateDependencyVersion.EnvironmentVariableOrValue();
		string privateDependencyType = opts.PrivateDependencyType.EnvironmentVariableOrValue();
		// The type is checked before PrivateDependencyInfo is built; if Validate throws,
		// RunLogic's catches handle the exception before any scan starts.
		CommandLineArgs.GeneralConfigurations.PrivateDependencyType.Validate(privateDependencyType);
		return new PrivateDependencyInfo(privateDependencyName, privateDependencyVersion, privateDependencyType);
	}

	private static async Task RunOfflineLogic(IComponentContext container, ScaResolverConfiguration opts)
	{
		// Offline mode resolves OfflineScanExecutor, the only executor CreateContainer registers
		// for it, and builds no credentials.
		OfflineScanExecutor scanExecutor = container.Resolve<OfflineScanExecutor>();
		_logger.Info("Starting scan from: " + opts.ScanPath);
		ScaAppResult scanResult = await scanExecutor.ScanProject(opts.ProjectName, opts.ScanPath, opts.ResolverResultPath, opts.BreakOnManifestFailure, GenerateScanArguments(opts), new SastScanArguments
		{
			SastServer = opts.SastServer,
			SastUserName = opts.SastUserName,
			SastPassword = opts.SastPassword,
			SastProjectId = opts.SastProjectId,
			SastProjectName = opts.SastProjectName,
			SastResultPath = opts.SastResultPath
		}, GeneratePrivateDependencyInfo(opts), opts.ContainersResultPath, opts.EnableContainerScan, opts.ContainersImages, opts.EnableSbomFirst, opts.SbomOutputPath, opts.SbomOutputName);
		_logger.Info($"Scan Id: {scanResult.ScanId}");
		// A failed scan exits here with 4, or with 0 under bypass, so the summary and file notices
		// below print only for a successful scan.
		if (scanResult.ScanStatusCode != ScanStatusCode.Success)
		{
			_logger.Info($"Scan was not successful with status: {scanResult.ScanStatusCode}");
			BypassExitCode(opts, 4);
		}
		// Offline mode stops after printing; it downloads no reports and runs no policy or
		// threshold checks, so exit codes 6 and 8 never occur on this path.
		PrintScanSummary(scanResult, opts);
		PrintReportLink(scanResult);
		if (!opts.ResolverResultPath.IsNullOrWhitespace())
		{
			Console.WriteLine("Resolved packages information was saved in the " + opts.ResolverResultPath + " file.");
		}
		if (!opts.ContainersResultPath.IsNullOrWhitespace())
		{
			Console.WriteLine("Resolved container packages information was saved in to " + opts.ContainersResultPath + ".");
		}
	}

	private static async Task RunUploadLogic(IComponentContext container, ScaResolverConfiguration opts)
	{
		AccessControlCredentials credentials = CreateAccessControlCredentials(opts);
		CloudScanExecutor cloudScanExecutor = container.Resolve<CloudScanExecutor>();
		// Upload mode sends a previously saved resolver result file instead of scanning ScanPath,
		// which is why the log names ResolverResultPath.
		_logger.Info("Starting scan from: " + opts.ResolverResultPath);
		ScaAppResult runScanResult = await cloudScanExecutor.UploadScanFromFileAsync(opts.ProjectName, opts.ScaAppUrl, opts.ManifestsPath, opts.ResolverResultPath, new SastScanArguments
		{
			SastServer = opts.SastServer,
			SastUserName = opts.SastUserName,
			SastPassword = opts.SastPassword,
			SastProjectId = opts.SastProjectId,
			SastProjectName = opts.SastProjectName,
			SastResultPath = opts.SastResultPath
		}, credentials, _scaResolverVersionInfo.Version, opts.ScanTags, opts.BreakOnManifestFailure, opts.ContainersResultPath);
		await RunCloudLogic(container, runScanResult, opts);
	}

	private static async Task RunCloudLogic(IComponentContext container, ScaAppResult reportResult, ScaResolverConfiguration opts)
	{
		_logger.Info($"Scan Id: {reportResult.ScanId}");
		// A non-successful scan exits here, so every step below runs only when the status is
		// Success.
		if (reportResult.ScanStatusCode != ScanStatusCode.Success)
		{
			_logger.Info($"Scan was not successful with status: {reportResult.ScanStatusCode}");
			BypassExitCode(opts, 4);
		}
		PrintRiskReportWarnings(reportResult.RiskReportWarnings);
		PrintScanSummary(reportResult, opts);
		PrintScanContainersResults(reportResult);
		PrintReportLink(reportResult);
		// Reports are downloaded before the policy and threshold checks, so they are saved even
		// when the process then exits with 8 or 6.
		await container.Resolve<IRiskReportExporter>().DownloadReports(reportResult.ScanId, opts.ProjectName, opts.ReportPath, opts.ReportType, opts.ReportExtension, opts.ReportContent);
		// The policy check runs first: when a policy breaks the build and the threshold is also
		// exceeded, the process exits with 8 and the threshold check never runs.
		if (PolicyViolationCalculator.ShouldBreakBuild(reportResult.PolicyEvaluation))
		{
			List<PolicyDto> policies = reportResult.PolicyEvaluation.Where(PolicyViolationCalculator.BreaksBuild).ToList();
			// With one breaking policy the warning reads "Policy violated! ... defined policy";
			// with two or more it reads "Policies violated! ... defined policies", with
			// ToTitleCase capitalizing the first letter.
			string policyWord = ((policies.Count > 1) ? "policies" : "policy");
			_logger.Warning(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(policyWord) + " violated! Scan indicates your project is violating defined " + policyWord + " with breaking build");
			foreach (PolicyDto policy in policies)
			{
				_logger.Warning(policy.Name + " violated!");
			}
			BypassExitCode(opts, 8);
		}
		// Exit code 6 is reached only when no policy broke the build.
		if (ScanRiskCalculator.IsThresholdExceeded(reportResult.RiskReportSummary, opts.SeverityThreshold))
		{
			_logger.Warning($"Threshold exceeded! Scan indicates your project has vulnerabilities with severity {opts.SeverityThreshold}, exceeding your predefined threshold.Review report for more detailed information");
			BypassExitCode(opts, 6);
		}
	}

	private static ScanArguments GenerateScanArguments(ScaResolverConfiguration opts)
	{
		// Local resolution is always on and partial results are always off; the remaining values
		// are copied from the configuration.
		ScanArguments scanArguments = new ScanArguments
		{
			ShouldResolveDependenciesLocally = true,
			ExcludePatterns = new ScanFilePattern(opts.ExcludePatterns),
			OverrideDefaultExcludePattern = opts.OverrideDefaultExcludes,
			ShouldResolvePartialResults = false,
			IgnoreDevDependencies = opts.IgnoreDevDependencies,
			IgnoreTestDependencies = opts.IgnoreTestDependencies
		};
		PythonVersion? pythonVersion = opts.PythonVersion;
		// An unset PythonVersion gives an empty mapping rather than null, and a set one gives a
		// single entry keyed "*" that holds that version.
		scanArguments.ProjectRelativePathsToPythonVersionsMapping = (!pythonVersion.HasValue) ? new Dictionary<string, PythonVersion>() : new Dictionary<string, PythonVersion>
		{
			{
				"*",
				opts.PythonVersion!.Value
			}
		};
		scanArguments.ExtractArchives = opts.ExtractArchives;
		scanArguments.IncludeArchiveFiles = opts.IncludeArchiveFiles;
		scanArguments.IncludeExtensionlessArchives = opts.IncludeExtensionlessArchives;
		scanArguments.ExtractDepth = opts.ExtractDepth;
		scanArguments.AdditionalScanArguments = opts.AdditionalScanArguments;
		scanArguments.GradleDevDependenciesScopes = opts.GradleDevDependenciesScopes;
		scanArguments.GradlePluginDependenciesScopes = opts.GradlePluginDependenciesScopes;
		scanArguments.GradleIncludedScopes = opts.GradleIncludeScopes;
		scanArguments.GradleExcludedScopes = opts.GradleExcludedScopes;
		scanArguments.GradleModulesToIgnore = opts.GradleModulesToIgnore;
		scanArguments.GradleModulesToInclude = opts.GradleModulesToInclude;
		scanArguments.Proxies = opts.Proxies;
		scanArguments.NugetCliPath = opts.NugetCliPath;
		scanArguments.NetRcPath = opts.NetRcPath;
		scanArguments.IvyReportTarget = opts.IvyReportTarget;
		scanArguments.IvyReportFilesDir = opts.IvyReportFilesDir;
		scanArguments.PipDepTreeVersion = opts.PipDepTreeVersion;
		scanArguments.GraphvizVersion = opts.GraphvizVersion;
		scanArguments.AdditionalManifestPatterns = opts.AdditionalManifestPatterns;
		// Two configuration flags are negated here: DisableParameterSanitization=true gives
		// ParameterSanitization=false, and DisableDeltaScan=true gives DeltaScanOnPrem=false.
		scanArguments.ParameterSanitization = !opts.DisableParameterSanitization;
		scanArguments.DeltaScanOnPrem = !opts.DisableDeltaScan;
		scanArguments.EnableSbomFirst = opts.EnableSbomFirst;
		scanArguments.ProjectName = opts.ProjectName;
		// Reads the version info set by LogToolInfo.
		scanArguments.ScaResolverVersion = _scaResolverVersionInfo.Version;
		scanArguments.SbomPackagesOnly = opts.SbomPackagesOnly;
		scanArguments.SbomBinariesOnly = opts.SbomBinariesOnly;
		return scanArguments;
	}

	private static void PrintRiskReportWarnings(IReadOnlyCollection<RiskReportWarningDto>? riskReportWarnings)
	{
		// Null and empty collections both return early.
		if (riskReportWarnings.IsNullOrEmpty())
		{
			return;
		}
		foreach (RiskReportWarningDto riskReportWarning in riskReportWarnings)
		{
			// The warning code and affected files are also passed to the logger as a structured
			// object alongside the message text.
			_logger.Warning("Scan warning: " + riskReportWarning.WarningCode, null, new { riskReportWarning.WarningCode, riskReportWarning.AffectedFiles });
		}
	}

	private static void PrintScanSummary(ScaAppResult result, IMultiSourceConfiguration opts)
	{
		Task.Delay(500).Await();
		ScaAppClient.ServiceClients.BffClient.RiskReport.RiskSummaryDto riskSummary = result.RiskReportSummary?.RiskSummary;
		IReadOnlyCollection<PolicyDto> violatedPolicies = result.PolicyEvaluation;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine().AppendLine();
		// Without a risk summary the whole block, violated policies included, is skipped, and only
		// the evidence notes below are printed.
		if (riskSummary != null)
		{
			// Missing legal risk counts print as 0 through the null-conditional access and ?? 0.
			stringBuilder.AppendLine("################################## Scan Summary ##################################").AppendLine($"Dependencies Found :\t\t\t{riskSummary.TotalPackages} (from which {riskSummary.DirectPackages} are direct)").AppendLine()
				.AppendLine($"Critical severity vulnerabilities:\t{riskSummary.CriticalVulnerabilityCount}")
				.AppendLine($"High severity vulnerabilities:\t\t{riskSummary.HighVulnerabilityCount}")
				.AppendLine($"Medium severity vulnerabilities:\t{riskSummary.MediumVulnerabilityCount}")
				.AppendLine($"Low severity vulnerabilities:\t\t{riskSummary.LowVulnerabilityCount}")
				.AppendLine($"Info severity vulnerabilities:\t\t{riskSummary.InfoVulnerabilityCount}")
				.AppendLine()
				.AppendLine($"Outdated packages: \t\t\t{riskSummary.TotalOutdatedPackages}")
				.AppendLine($"Vulnerable packages: \t\t\t{riskSummary.VulnerablePackages}")
				.AppendLine($"Critical severity packages: \t\t{riskSummary.CriticalVulnerablePackages}")
				.AppendLine($"High severity packages: \t\t{riskSummary.HighVulnerablePackages}")
				.AppendLine($"Medium severity packages: \t\t{riskSummary.MediumVulnerablePackages}")
				.AppendLine($"Low severity packages: \t\t\t{riskSummary.LowVulnerablePackages}")
				.AppendLine($"Info severity packages: \t\t{riskSummary.InfoVulnerablePackages}")
				.AppendLine()
				.AppendLine($"Total packages with legal risk: \t{riskSummary.TotalPackagesWithLegalRisk}")
				.AppendLine("Critical legal risks: \t\t\t" + (riskSummary.LegalRisksCount?.CriticalCount ?? 0))
				.AppendLine("High legal risks: \t\t\t" + (riskSummary.LegalRisksCount?.HighCount ?? 0))
				.AppendLine("Medium legal risks: \t\t\t" + (riskSummary.LegalRisksCount?.MediumCount ?? 0))
				.AppendLine("Low legal risks: \t\t\t" + (riskSummary.LegalRisksCount?.LowCount ?? 0))
				.AppendLine("Info legal risks: \t\t\t" + (riskSummary.LegalRisksCount?.InfoCount ?? 0));
			// Each violated policy gets one line that lists only its violated rules: a policy P
			// whose rules A and C are violated and B is not prints "P:\t\tA, C".
			if (violatedPolicies.Any((PolicyDto p) => p.IsViolated))
			{
				stringBuilder.AppendLine().AppendLine("Violated policies found:").AppendLine();
				foreach (PolicyDto violatedPolicy in violatedPolicies.Where((PolicyDto p) => p.IsViolated))
				{
					stringBuilder.AppendLine($"{violatedPolicy.Name}:\t\t{string.Join(", ", from r in violatedPolicy.Rules
						where r.IsViolated
						select r.Name)}");
				}
			}
			stringBuilder.AppendLine("##################################################################################");
		}
		// These notes are printed whether or not a risk summary was present.
		if (opts.DisableEvidenceCloudAnalysis)
		{
			stringBuilder.AppendLine("Resolved packages were not analyzed in the cloud, omit the '-l/--disable-cloud-analysis' flag to perform the analysis.");
		}
		if (!opts.SaveEvidencePath.IsNullOrWhitespace())
		{
			stringBuilder.AppendLine($"Resolved packages information was saved in the {opts.SaveEvidencePath} file.");
		}
		Console.WriteLine(stringBuilder);
	}

	private static void PrintReportLink(ScaAppResult result)
	{
		// A null, empty or whitespace URL prints nothing.
		if (!result.RiskReportUrl.IsNullOrWhitespace())
		{
			Console.WriteLine("Full report available at: " + result.RiskReportUrl);
		}
	}

	private static void PrintScanContainersResults(ScaAppResult result)
	{
		// Both the result and its RiskReportSummary may be null; without a container summary
		// nothing is printed and no delay happens.
		ScaAppClient.Dtos.ContainersRiskSummary containersRiskSummary = result?.RiskReportSummary?.ContainersRiskSummary;
		if (containersRiskSummary != null)
		{
			Task.Delay(500).Await();
			Console.WriteLine(new StringBuilder().AppendLine().AppendLine("####################### Containers Vulnerabilities Results #######################").AppendLine()
				.AppendLine($"Critical severity containers vulnerabilities:\t\t{containersRiskSummary.CriticalVulnerabilityCount}")
				.AppendLine($"High severity containers vulnerabilities:\t\t{containersRiskSummary.HighVulnerabilityCount}")
				.AppendLine($"Medium severity containers vulnerabilities:\t\t{containersRiskSummary.MediumVulnerabilityCount}")
				.AppendLine($"Low severity containers vulnerabilities:\t\t{containersRiskSummary.LowVulnerabilityCount}")
				.AppendLine($"Unknown severity containers vulnerabilities:\t\t{containersRiskSummary.UnknownVulnerabilityCount}")
				.AppendLine("##################################################################################")
				.AppendLine());
		}
	}

	private static AccessControlCredentials CreateAccessControlCredentials(IMultiSourceConfiguration opts)
	{
		// A non-empty SSO provider name takes precedence: the account is kept and Username and
		// Password are ignored.
		if (!opts.SsoProviderName.IsNullOrEmpty())
		{
			return new AccessControlCredentials(opts.SsoProviderName, opts.Account);
		}
		return new AccessControlCredentials(opts.Username, opts.Password, opts.Account);
	}

	private static ILifetimeScope CreateContainer(ScaResolverConfiguration scaAppClientConfiguration, Verbs.ExecutionMode mode)
	{
		ContainerBuilder containerBuilder = new ContainerBuilder();
		// Offline mode registers only its executor, without the client module, IScaAppClient or
		// CloudScanExecutor, so resolving CloudScanExecutor in this mode would fail.
		if (mode == Verbs.ExecutionMode.Offline)
		{
			containerBuilder.RegisterType<OfflineScanExecutor>();
		}
		else
		{
			containerBuilder.RegisterModule(new ScaAppClientRegistrar(scaAppClientConfiguration));
			containerBuilder.RegisterType<ScaAppClient.ScaAppClient>().As<IScaAppClient>();
			containerBuilder.RegisterType<CloudScanExecutor>();
		}
		RegisterSastConfigurations(containerBuilder, scaAppClientConfiguration);
		ServiceCollection services = new ServiceCollection();
		services.AddLogging(delegate(Microsoft.Extensions.Logging.ILoggingBuilder loggerBuilder)
		{
			// Logs go to a subfolder named after the project; for example, LogsDirectory "logs"
			// and ProjectName "app" give "logs/app" with Unix-style separators.
			string text = Path.Combine(scaAppClientConfiguration.LogsDirectory, scaAppClientConfiguration.ProjectName);
			DormeViaLoggerOptions options = new DormeViaLoggerOptions
			{
				IsQuiet = scaAppClientConfiguration.Quiet,
				LogLevel = scaAppClientConfiguration.LogLevel.ToLogLevel(),
				LogsDirectory = text
			};
			loggerBuilder.AddPelderaConsoleLogger(options, delegate(DormeViaFormatterOptions options)
			{
				options.WriteMetrics = false;
			});
			// AddLogging runs this delegate while the services are configured, so the path is
			// printed during container construction.
			Console.WriteLine("Writing logs to " + text);
		});
		services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
		// Populate copies the service collection's registrations into the Autofac builder, so
		// anything added to services must come before this call.
		containerBuilder.Populate(services);
		// No lifetime is set, so the factory creates a new HttpClient each time one is resolved.
		containerBuilder.Register((IComponentContext _) => new HttpClient()).As<HttpClient>();
		containerBuilder.RegisterType<SastService>().AsImplementedInterfaces();
		containerBuilder.RegisterImageResolver(false);
		// The proxy service is built on each resolution from the parsed configuration and the
		// container's IExtendedLogger.
		containerBuilder.Register((IComponentContext context) => new ClientProxyService(scaAppClientConfiguration, context.Resolve<IExtendedLogger>())).As<IClientProxyService>();
		RegisterSourceResolverConfiguration(containerBuilder);
		// Components that take a CancellationToken receive CancellationToken.None, a token that is
		// never cancelled.
		containerBuilder.Register((IComponentContext _) => CancellationToken.None).AsSelf();
		return containerBuilder.Build();
	}

	private static void RegisterSastConfigurations(ContainerBuilder builder, IScaAppClientConfiguration scaAppClientConfiguration)
	{
		builder.RegisterModule<SastProviderRegistrar>();
		// Registered as a single instance, so every consumer shares the timeouts read from the
		// configuration.
		builder.Register((IComponentContext _) => new SastClientConfiguration
		{
			OldResultsThresholdMinutes = scaAppClientConfiguration.OldResultsThresholdMinutes,
			EngineResultsSendTimeOut = scaAppClientConfiguration.EngineResultsSendTimeOutMinutes,
			EngineResultsReceiveTimeOut = scaAppClientConfiguration.EngineResultsReceiveTimeOutMinutes
		}).As<ISastClientConfiguration>().SingleInstance();
		// The old-results threshold is converted from minutes; for example, 60 becomes a one-hour
		// TimeSpan.
		builder.Register((IComponentContext ctx) => new SastServerProvider(ctx.Resolve<IClientsProvider>(), ctx.Resolve<IExtendedLogger>(), TimeSpan.FromMinutes(scaAppClientConfiguration.OldResultsThresholdMinutes), null)).As<ISastServerProvider>().SingleInstance();
	}

	private static void RegisterSourceResolverConfiguration(ContainerBuilder builder)
	{
		SourceResolverScaResolverConfiguration strategy = new SourceResolverScaResolverConfiguration();
		// The same pre-built configuration object is handed to every consumer of
		// ISourceResolverConfiguration.
		builder.RegisterInstance(strategy).As<ISourceResolverConfiguration>().SingleInstance();
		builder.RegisterType<CxOneProjectsClient>().As<ICxOneProjectsClient>().SingleInstance();
		builder.RegisterModule<ScaResolverRegistrar>();
	}

	private static void LogToolInfo(IEnumerable<string> args, IMultiSourceConfiguration options)
	{
		// Version info is loaded and logged at every log level; only the argument dump below
		// depends on the level.
		_scaResolverVersionInfo = _scaResolverVersionInfoProvider.GetScaResolverVersion();
		_scaResolverVersionInfo.LogToolVersion(_logger);
		// Levels above Information, such as Warning or Error, return here and skip building the
		// argument dump.
		if (options.LogLevel.ToLogLevel() > Microsoft.Extensions.Logging.LogLevel.Information)
		{
			return;
		}
		// Both password options' names are read by reflection from the OptionAttribute on the
		// Password and SastPassword properties, so masking follows any rename of those options.
		OptionAttribute[] passwordOptionAttributes = new OptionAttribute[2]
		{
			(OptionAttribute)Attribute.GetCustomAttribute(typeof(IScaConfigurationFlags).GetProperty("Password"), typeof(OptionAttribute)),
			(OptionAttribute)Attribute.GetCustomAttribute(typeof(ISastConfigurationFlags).GetProperty("SastPassword"), typeof(OptionAttribute))
		};
		// This walks the arguments and carries a flag that says the next one is a password value.
		// For example, "-p secret" is logged as "[-p ************* ]". The flag is set by matching
		// an option's short or long name after its leading dashes are trimmed. A value attached to
		// its option with "=" is masked in place: "--password=secret" is logged as
		// "--password=*************".
		Func<string, bool> isPasswordOption = (string option) => passwordOptionAttributes.Any((OptionAttribute x) => x.ShortName.EqualsIgnoreCase(option.Trim().TrimStart('-')) || x.LongName.EqualsIgnoreCase(option.Trim().TrimStart('-')));
		// The aggregate state pairs the output builder with a flag that masks the next argument;
		// every argument is followed by a space before the closing bracket, so "--user bob" is
		// logged as "[--user bob ]".
		string sanitizedArgs = args.Aggregate<string, (StringBuilder sanitizedArgsBuilder, bool skipSanitization)>((new StringBuilder("["), false), delegate((StringBuilder sanitizedArgsBuilder, bool skipSanitization) aggr, string arg)
		{
			StringBuilder sanitizedArgsBuilder = aggr.sanitizedArgsBuilder;
			if (aggr.skipSanitization)
			{
				return (sanitizedArgsBuilder.Append("************* "), false);
			}
			int equalsIndex = arg.IndexOf('=');
			// An argument that starts with "=" has index 0 and is not split as option=value; it
			// falls through to the whole-argument check.
			if (equalsIndex > 0 && isPasswordOption(arg.Substring(0, equalsIndex)))
			{
				return (sanitizedArgsBuilder.Append(arg, 0, equalsIndex + 1).Append("************* "), false);
			}
			return (sanitizedArgsBuilder.Append(arg).Append(' '), isPasswordOption(arg));
		}).sanitizedArgsBuilder.Append(']').ToString();
		// GetEntryAssembly can return null, and the executing assembly is used in that case.
		Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
		string executableLocation = Path.Combine(AppContext.BaseDirectory, entryAssembly.ManifestModule.ScopeName);
		_logger.Debug($"Command-line arguments: {sanitizedArgs}, working directory: {Directory.GetCurrentDirectory()}, location: {executableLocation}");
	}
}
