using Microsoft.Extensions.DependencyInjection;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.Logging.Registration;
using Xunit;

namespace ScaResolver.Tests.Logging;

public class LoggingRegistrationTests
{
    [Fact]
    public void ExtendedLoggerInfoLineReachesTheLogFile()
    {
        // A fresh folder per run, so Assert.Single below sees only this run's log file.
        var logsDirectory = Path.Combine(Path.GetTempPath(), "peldera-logging-" + Guid.NewGuid().ToString("N"));
        try
        {
            // At Debug level an Info line passes the level filter.
            var options = new DormeViaLoggerOptions { IsQuiet = true, LogLevel = Microsoft.Extensions.Logging.LogLevel.Debug, LogsDirectory = logsDirectory };
            var provider = new ServiceCollection()
                .RegisterPelderaLoggerDependencies()
                .AddLogging(b => b.AddPelderaConsoleLogger(options, o => o.WriteMetrics = false))
                .BuildServiceProvider();

            provider.GetRequiredService<IExtendedLogger>().Info("hello from L6");
            // The provider is disposed before the file is read so that any buffered output has
            // been written.
            provider.Dispose();

            var logFile = Assert.Single(Directory.GetFiles(logsDirectory, "*.log"));
            Assert.Contains("hello from L6", File.ReadAllText(logFile));
        }
        finally
        {
            // Runs even when an assertion fails, so no temp folders are left behind.
            if (Directory.Exists(logsDirectory)) Directory.Delete(logsDirectory, true);
        }
    }
}
