using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Peldera.Logging.Apm.Extensions;
using Peldera.Logging.Metrics.Extensions;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class LoggingTests
{
    [Fact]
    public void SentMetricWritesMetricLine()
    {
        var logger = new TestLogger();

        logger.BuildMetric("requests").WithDimension("UserId", "42").WithCountValue().Send();

        var line = Assert.Single(logger.Messages);
        // A count metric sends the value 1.
        Assert.StartsWith("[METRIC] requests = 1 (count) [", line);
        // The dimension key UserId is written as user_id.
        Assert.Contains("user_id, 42", line);
    }

    [Fact]
    public void CaptureSpanStartsAndStopsChildActivity()
    {
        var stopped = new List<Activity>();
        // Without a listener that samples this source, no activity is created and the transaction
        // would be null.
        using var listener = new ActivityListener
        {
            ShouldListenTo = s => s.Name == "Peldera.Logging.Apm",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = a => { lock (stopped) stopped.Add(a); },
        };
        ActivitySource.AddActivityListener(listener);
        ILogger logger = new TestLogger();

        var root = logger.StartTransaction("tx");
        var ran = false;
        logger.CaptureSpan("load-data", () => ran = true);
        logger.StopTransaction(root);

        Assert.True(ran);
        var span = Assert.Single(stopped, a => a.DisplayName == "load-data");
        // The span is a child of the transaction because the transaction is the current activity
        // when the span starts.
        Assert.Same(root, span.Parent);
        Assert.Equal("CustomSpan", span.GetTagItem("span.type"));
        // Every transaction started with no current activity comes from the one source.
        var next = logger.StartTransaction("tx2");
        logger.StopTransaction(next);
        Assert.Same(root!.Source, next!.Source);
    }
}
