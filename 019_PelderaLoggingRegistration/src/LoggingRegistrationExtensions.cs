/*
 * Extension methods that plug Peldera logging into a host or logging builder.
 * ConfigurePelderaLogger replaces every logging provider with a JSON console formatter, can add
 * category filters, and registers the IExtendedLogger and enricher singletons.
 * AddPelderaConsoleLogger instead sets a minimum level, adds a plain console provider unless
 * quiet, and adds a file provider whose timestamped file sits in a directory resolved against the
 * executable's folder. File providers are built lazily by the service provider from a fixed
 * options snapshot, so the formatter options configuration must be registered before the provider
 * is resolved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Peldera.Logging.Abstractions.Enriching;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Enrichers;
using Peldera.Logging.FileLogging;
using Peldera.Logging.Formatters;
using Peldera.Logging.Logger;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace Peldera.Logging.Registration;

public static class LoggingRegistrationExtensions
{
    public static IHostApplicationBuilder ConfigurePelderaLogger(this IHostApplicationBuilder builder, bool suppressCommonVerboseLogs = true)
    {
        // Passes a no-op configure, so the formatter options keep their defaults.
        return builder.ConfigurePelderaLogger(_ => { }, suppressCommonVerboseLogs);
    }

    public static IHostApplicationBuilder ConfigurePelderaLogger(this IHostApplicationBuilder builder, Action<DormeViaFormatterOptions> configure, bool suppressCommonVerboseLogs = true)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Clearing first makes the Peldera JSON console the only provider. Any default console or
        // debug provider added by the host builder is removed.
        builder.Logging.ClearProviders();
        builder.Logging.AddPelderaLogger(configure);

        if (suppressCommonVerboseLogs)
        {
            // Filters match by category prefix and the longest matching prefix wins, so these
            // apply only to the listed libraries, and other categories keep the host's configured
            // levels.
            ApplyCommonLogLevelFilters(builder.Logging);
        }

        // Registered after the logging setup, but the factories below resolve ILoggerFactory only
        // when the logger is first requested.
        builder.Services.RegisterPelderaLoggerDependencies();

        return builder;
    }

    private static void ApplyCommonLogLevelFilters(ILoggingBuilder builder)
    {
        // Suppress common .NET and library noise by default
        builder.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.AddFilter("Microsoft.AspNetCore.Hosting", LogLevel.Warning);
        builder.AddFilter("Microsoft.AspNetCore.Routing", LogLevel.Warning);
        builder.AddFilter("Microsoft.AspNetCore.Mvc", LogLevel.Warning);
        builder.AddFilter("Microsoft.AspNetCore.HttpLogging", LogLevel.Warning);
        
        // Database logging
        builder.AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning);
        builder.AddFilter("Microsoft.EntityFrameworkCore.Database.Command", LogLevel.Warning);
        
        // Networking
        builder.AddFilter("System.Net.Http.HttpClient", LogLevel.Warning);
        
        builder.AddFilter("Polly", LogLevel.Error);
        // Being more specific than "Microsoft.AspNetCore.Hosting", this rule takes precedence, so
        // Hosting.Diagnostics logs only Error and above while the rest of Hosting logs Warning.
        builder.AddFilter("Microsoft.AspNetCore.Hosting.Diagnostics", LogLevel.Error);
        builder.AddFilter("Microsoft.AspNetCore.Diagnostics.ExceptionHandlerMiddleware", LogLevel.Error);
    }

    public static IServiceCollection RegisterPelderaLoggerDependencies(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Every consumer of IExtendedLogger shares one instance writing under the single category
        // "Peldera.Logging", whatever class injects it.
        services.AddSingleton<IExtendedLogger>(sp =>
        {
            var factory = sp.GetRequiredService<ILoggerFactory>();
            var logger = factory.CreateLogger("Peldera.Logging");
            return new ExtendedLogger(logger);
        });
        services.AddSingleton<IExtendedLoggerEnricher>(sp =>
        {
            var factory = sp.GetRequiredService<ILoggerFactory>();
            return new ExtendedLoggerContextEnricher(factory.CreateLogger<ExtendedLoggerContextEnricher>());
        });

        return services;
    }

    public static ILoggingBuilder AddPelderaLogger(this ILoggingBuilder builder)
    {
        return builder.AddPelderaLogger(_ => { });
    }

    public static ILoggingBuilder AddPelderaLogger(this ILoggingBuilder builder, Action<DormeViaFormatterOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Registers the formatter type and binds the caller's configure delegate to its options
        // type.
        builder.AddConsoleFormatter<DormeViaJsonConsoleFormatter, DormeViaFormatterOptions>(configure);

        builder.AddConsole(options =>
        {
            // This has to match the Name that DormeViaJsonConsoleFormatter reports, or the console
            // provider will not use it.
            options.FormatterName = "dormevia-json";
        });

        return builder;
    }

    public static ILoggingBuilder AddPelderaConsoleLogger(this ILoggingBuilder builder, DormeViaLoggerOptions options)
    {
        return builder.AddPelderaConsoleLogger(options, _ => { });
    }

    public static ILoggingBuilder AddPelderaConsoleLogger(this ILoggingBuilder builder, DormeViaLoggerOptions options, Action<DormeViaFormatterOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);

        builder.AddConsoleFormatter<DormeViaConsoleFormatter, DormeViaFormatterOptions>(configure);

        // Configure logging level
        builder.SetMinimumLevel(options.LogLevel);

        // Add console provider if not quiet
        if (!options.IsQuiet)
        {
            // Quiet mode drops only the console output; the file provider below is still added.
            builder.AddConsole(loggerOptions =>
            {
                // This has to match the Name that DormeViaConsoleFormatter reports.
                loggerOptions.FormatterName = "dormevia-console";
            });
        }

        // Add file provider with console formatter
        var logPath = Path.Combine(SanitizePath(options.LogsDirectory), $"{DateTime.UtcNow:yyyy-MM-dd_HH_mm_ss}.log");
        // The file name comes from UTC time at registration, in the form yyyy-MM-dd_HH_mm_ss.log,
        // which avoids colons, so each startup normally opens a new file, and Append keeps an
        // existing file's content if the name repeats.
        builder.AddFile<DormeViaConsoleFormatter, DormeViaFormatterOptions>(logPath, fileOptions =>
        {
            fileOptions.Append = true;
        }, configure);

        return builder;
    }

    private static ILoggingBuilder AddFile<TFormatter, TFormatterOptions>(this ILoggingBuilder builder, string filePath, Action<FileLoggerOptions>? configureOptions = null, Action<TFormatterOptions>? configureFormatter = null)
        where TFormatter : ConsoleFormatter
        where TFormatterOptions : ConsoleFormatterOptions, new()
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // Configure the formatter options if provided
        if (configureFormatter != null)
        {
            // Runs when IOptions of TFormatterOptions is first built, so the factory below sees
            // the configured values.
            builder.Services.Configure(configureFormatter);
        }

        // TryAddEnumerable skips the descriptor if an ILoggerProvider with implementation
        // FileLoggerProvider is already registered, so only the first file registration on a
        // builder takes effect.
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>(sp =>
        {
            // Get formatter options
            var formatterOptions = sp.GetRequiredService<IOptions<TFormatterOptions>>();
            
            // Create formatter instance
            var formatter = ActivatorUtilities.CreateInstance<TFormatter>(sp, formatterOptions);
            
            // Build file logger options
            var options = new FileLoggerOptions { Path = filePath };
            configureOptions?.Invoke(options);
            
            // The options are fixed once the provider is created; later configuration changes
            // never reach the file logger.
            var optionsMonitor = new StaticOptionsMonitor<FileLoggerOptions>(options);
            
            return new FileLoggerProvider(optionsMonitor, formatter);
        }));

        return builder;
    }

    private static ILoggingBuilder AddFile(this ILoggingBuilder builder, string filePath, string formatterName, Action<FileLoggerOptions>? configureOptions = null)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(formatterName);

        // Same single-provider rule as the generic overload: a second FileLoggerProvider
        // registration is ignored.
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>(sp =>
        {
            // Get all registered console formatters and find the one with the matching name
            var allFormatters = sp.GetServices<ConsoleFormatter>();
            ConsoleFormatter? formatter = null;
            foreach (var f in allFormatters)
            {
                // Picks the first formatter whose Name matches exactly, case included; later
                // formatters with the same name are never used.
                if (f.Name == formatterName)
                {
                    formatter = f;
                    break;
                }
            }
            
            if (formatter is null)
            {
                // Raised when the provider is resolved, not at registration, so a missing
                // formatter surfaces at host startup.
                throw new InvalidOperationException($"No ConsoleFormatter with name '{formatterName}' was found. Make sure to register the formatter before calling AddFile.");
            }
            
            // Build file logger options
            var options = new FileLoggerOptions { Path = filePath, FormatterName = formatterName };
            configureOptions?.Invoke(options);
            
            var optionsMonitor = new StaticOptionsMonitor<FileLoggerOptions>(options);
            
            return new FileLoggerProvider(optionsMonitor, formatter);
        }));

        return builder;
    }

    /// <summary>
    /// Returns the one snapshot for every options name and never raises change notifications.
    /// </summary>
    private sealed class StaticOptionsMonitor<T> : IOptionsMonitor<T>
    {
        public StaticOptionsMonitor(T currentValue)
        {
            CurrentValue = currentValue;
        }

        public T CurrentValue { get; }

        public T Get(string? name) => CurrentValue;

        /// <summary>
        /// A single shared instance is returned because unsubscribing has nothing to undo.
        /// </summary>
        public IDisposable OnChange(Action<T, string?> listener) => NullDisposable.Instance;

        private sealed class NullDisposable : IDisposable
        {
            public static NullDisposable Instance { get; } = new();

            public void Dispose()
            {
            }
        }
    }

    private static string SanitizePath(string directory, string? filename = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);

        // Fully qualified directories are returned as given and are not created here.
        if (!Path.IsPathFullyQualified(directory))
        {
            // Relative path - combine with executable directory
            var sanitizedFileName = filename?.SanitizeFileName();
            // Strips leading dots and separators so the path stays below the executable's folder;
            // where the separator is '/', "../logs" and "./logs" both become "logs".
            var sanitizedDir = directory.TrimStart('.', Path.DirectorySeparatorChar);
            var fullDirectory = Path.Combine(
                Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) ?? string.Empty,
                sanitizedDir,
                sanitizedFileName ?? string.Empty);

            // Ensure directory exists
            if (!Directory.Exists(fullDirectory))
            {
                // Creates intermediate directories too; a failure such as missing permission
                // propagates to the registration call.
                Directory.CreateDirectory(fullDirectory);
            }

            return fullDirectory;
        }

        return directory;
    }

    private static string SanitizeFileName(this string file)
    {
        // Removes each invalid file-name character in turn; '/' is invalid on every platform, so
        // "a/b.log" becomes "ab.log".
        return Path.GetInvalidFileNameChars().Aggregate(file, (s, c) => s.Replace(c.ToString(), string.Empty));
    }
}
