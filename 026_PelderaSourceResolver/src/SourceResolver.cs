/*
 * Runs a dependency scan for a project and exposes sandbox helpers. ScanProjectAsync validates its
 * input and has the scan settings builder apply flags and build and publish contexts. It then
 * sends an environment-info request through MediatR for each recognised execution environment.
 * Finally it resolves a scan executor in a fresh Autofac lifetime scope and times the scan under
 * "ScanTime". Contexts are cleared when the scan finishes or fails, and on cancellation during the
 * environment checks. The other public methods each open their own lifetime scope and resolve one
 * service. They then either log and rethrow, or log and return a default.
 */
using Autofac;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Peldera.SourceResolver.CocoaPods;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Npm;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Pip;
using MediatR;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.ScaResolverResults;
using Peldera.SourceResolver.SandboxManagement;
using Peldera.SourceResolver.SandboxManagement.Exceptions;
using Peldera.SourceResolver.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver;


[ExcludeFromCodeCoverage]
public sealed class SourceResolver : ISourceResolver
{
    private readonly IScanSettingsBuilder _scanSettingsBuilder;
    private readonly ILifetimeScope _context;
    private readonly IMediator _mediator;
    private readonly IExtendedLogger _logger;

    public SourceResolver(ILifetimeScope context, IMediator mediator, IExtendedLogger logger,
        IScanSettingsBuilder scanSettingsBuilder)
    {
        _logger = logger;
        _context = context;
        _mediator = mediator;
        _scanSettingsBuilder = scanSettingsBuilder;
    }

    public async Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments, IReadOnlyCollection<CommandExecution.ExecutionEnvironments.ExecutionEnvironment> executionEnvironments)
    {
        // Overload for scans with no private dependency details; it forwards an empty
        // PrivateDependencyInfo.
        return await ScanProjectAsync(projectPath, scanArguments, executionEnvironments, new PrivateDependencyInfo());
    }

    public async Task<SourceResolverResult> ScanProjectAsync(string projectPath, ScanArguments scanArguments, IReadOnlyCollection<CommandExecution.ExecutionEnvironments.ExecutionEnvironment> executionEnvironments, IPrivateDependencyInfo privateDependencyInfo)
    {
        // Validation runs before any provider state is touched, so a null argument or a blank path
        // leaves nothing to clean up.
        Ensure.NotNull(nameof(scanArguments), scanArguments);
        Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);

        _scanSettingsBuilder.SetupScan(scanArguments);

        var (userContext, projectContext) = await _scanSettingsBuilder.InitializeContexts(scanArguments, privateDependencyInfo, projectPath);
        // Contexts are set before the try blocks; a cancellation in the first or anything in the
        // second clears them. An exception thrown in InitializeContexts leaves no contexts set.
        _scanSettingsBuilder.SetupScanContexts(projectContext, userContext);

        try
        {
            // Environments are queried one at a time in collection order. Keys that
            // GetExecutionEnvironmentInfoRequest does not recognise return null and are skipped.
            foreach (var executionEnvironment in executionEnvironments)
            {
                var executionEnvironmentInfoRequest = GetExecutionEnvironmentInfoRequest(executionEnvironment);
                if (executionEnvironmentInfoRequest != null)
                {
                    await _mediator.Send(executionEnvironmentInfoRequest);
                }
            }
        }
        catch (Exception ex) when(ex is not OperationCanceledException)
        {
            // Any failure other than cancellation is only logged, and the scan still goes ahead in
            // the next block.
            _logger.Error("Unable to check execution environments info.", ex);
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the whole call. The contexts must be cleared here because the
            // second block's finally is never reached.
            _scanSettingsBuilder.CleanScanContexts();
            throw;
        }

        try
        {
            // Each scan gets its own lifetime scope, so the collector and executor are resolved
            // per call. The scope is disposed asynchronously only after the awaited scan result is
            // returned.
            await using var scope = _context.BeginLifetimeScope();
            var executionTimeCollector = scope.Resolve<IExecutionTimeCollector>();
            var scanExecutor = scope.Resolve<IScanExecutor>();

            // The executor's scan is wrapped by the collector, which records its duration under
            // the "ScanTime" label and passes the result through.
            return await executionTimeCollector.CollectExecutionTimeAsync(() => scanExecutor.ScanProjectAsync(executionEnvironments), "ScanTime");
        }
        finally
        {
            // Runs on both success and exception, so the published contexts never outlive the
            // scan.
            _scanSettingsBuilder.CleanScanContexts();
        }
    }

    public async Task<SourceResolverResult> CheckIfScaResolverResult(ScanArguments scanArguments, string projectPath)
    {
        // Any exception while resolving the checker or checking the path is logged and swallowed,
        // so callers always get a result object.
        try
        {
            await using var scope = _context.BeginLifetimeScope();
            var scaResolverChecker = scope.Resolve<IScaResolverChecker>();
            var sourceResolverResult = await scaResolverChecker.CheckIfItComesFromScaResolver(projectPath);

            return sourceResolverResult;
        }
        catch (Exception ex)
        {
            _logger.Error("Error checking if the received zip is a result from ScaResolver.", ex);
            // The fallback is a default-constructed SourceResolverResult.
            return new SourceResolverResult();
        }
    }

    public async Task<string> CreateSandbox(SandboxParameters sandboxParameters)
    {
        try
        {
            await using var scope = _context.BeginLifetimeScope();
            var sandboxCreator = scope.Resolve<ISandboxCreator>();

            return await sandboxCreator.CreateSandbox(sandboxParameters);
        }
        catch (StartingSandboxException ex)
        {
            // StartingSandboxException carries a Result that is logged alongside the exception;
            // every exception is rethrown unchanged.
            _logger.Error("Error creating the sandbox the scan was not performed.", ex, ex.Result);
            throw;
        }
        catch (Exception ex)
        {
            _logger.Error("Error creating the sandbox the scan was not performed.", ex);
            throw;
        }
        finally
        {
            // The scan contexts are cleared whether sandbox creation succeeds or throws.
            _scanSettingsBuilder.CleanScanContexts();
        }
    }

    public async Task<string> CreatePackageManagersSandbox(IEnumerable<CommandExecution.ExecutionEnvironments.ExecutionEnvironment> executionEnvironments)
    {
        try
        {
            await using var scope = _context.BeginLifetimeScope();
            var sandboxCreator = scope.Resolve<ISandboxCreator>();

            return await sandboxCreator.CreatePackageManagersSandbox(executionEnvironments);
        }
        catch (StartingSandboxException ex)
        {
            // Same logging and rethrow pattern as CreateSandbox, but this method does not clear
            // the scan contexts.
            _logger.Error("Error creating the package managers sandbox the scan was not performed.", ex, ex.Result);
            throw;
        }
        catch (Exception ex)
        {
            _logger.Error("Error creating the package managers sandbox the scan was not performed.", ex);
            throw;
        }
    }

    public async Task LogSandboxEvents(string resourceName)
    {
        try
        {
            await using var scope = _context.BeginLifetimeScope();
            var sandboxCreator = scope.Resolve<ISandboxCreator>();

            var commandResult = await sandboxCreator.GetSandboxEvents(resourceName);

            // The events returned for the named resource are logged at info level. Any failure is
            // logged at error level and not rethrown.
            _logger.Info("Events triggered in the cluster for this resource.", commandResult);
        }
        catch (Exception ex)
        {
            _logger.Error("Error getting the sandbox events.", ex);
        }
    }

    private static IRequest? GetExecutionEnvironmentInfoRequest(CommandExecution.ExecutionEnvironments.ExecutionEnvironment executionEnvironment)
    {
        var envName = executionEnvironment.Env;
        var key = executionEnvironment.Key;
         // Arms are tested top to bottom, so the Lerna arm must come before the plain "NPM" arm.
         // For example, Key "NPM" with Env "Lerna" gives a Lerna request, while Key "NPM" with any
         // other Env gives an Npm request. Matching is exact and case-sensitive, and any other key
         // returns null.
         return key switch
        {
            "COCOAPODS" => new CocoaPodsExecutionEnvironmentInfoRequest(executionEnvironment),
            "GRADLE" => new GradleExecutionEnvironmentInfoRequest(executionEnvironment),
            "NPM" when envName == "Lerna" => new LernaExecutionEnvironmentInfoRequest(executionEnvironment),
            "NPM" => new NpmExecutionEnvironmentInfoRequest(executionEnvironment),
            "PYTHON" => new PipExecutionEnvironmentInfoRequest(executionEnvironment),
            _ => null
        };
    }
}
