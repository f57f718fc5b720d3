/*
 * Wraps System.Diagnostics activities in ILogger extension methods, so callers can time work as
 * spans or transactions, tag the current activity, and carry trace context across process
 * boundaries. Span methods open a child of Activity.Current from that activity's own source.
 * Transaction methods start a server-kind activity, optionally under a parent parsed from a
 * TraceContext. Each wrapper runs the delegate inside a using scope, records any exception and an
 * error status on the activity, and rethrows. An empty name, and in most wrappers an empty type,
 * skips tracing but still runs the delegate.
 */
using Peldera.Logging.Apm.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Peldera.Logging.Apm.Extensions;

public static class ApmExtensions
{
    /// <summary>
    /// Shared for the process lifetime; transactions use it only when no activity is current.
    /// </summary>
    private static readonly ActivitySource ApmActivitySource = new("Peldera.Logging.Apm", "1.0.0");

    [Obsolete("Use AddTransactionTag method.")]
    public static ILogger AddTransactionLabel(this ILogger logger, string key, string value) => AddTransactionTag(logger, key, value);

    public static ILogger AddTransactionTag(this ILogger logger, string key, string value)
    {
        // Both key and value must be non-empty, or nothing is tagged. With no current activity the
        // call does nothing either way, and returning the logger lets calls chain.
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return logger;
        Activity.Current?.SetTag(key, value);
        return logger;
    }

    /// <summary>
    /// Runs action inside a child span. With no current activity, CreateChildActivity returns null,
    /// so the action still runs but is not traced. In this overload only an empty name bypasses the
    /// span.
    /// </summary>
    public static ILogger CaptureSpan(this ILogger logger, string name, Action action, string type = "CustomSpan", string? subType = null, [CallerMemberName] string? callerName = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            action();
            return logger;
        }

        // The using declaration disposes the activity when the method exits, even if the action
        // throws. Disposing stops the activity and makes the previous activity current again.
        using var activity = CreateChildActivity(name, callerName);
        activity?.SetTag("span.type", type);
        if (!string.IsNullOrEmpty(subType))
        {
            activity?.SetTag("span.subtype", subType);
        }

        try
        {
            action();
        }
        catch (Exception ex)
        {
            // Records the exception as an event and marks the span as failed, then the bare throw
            // rethrows it with its original stack trace.
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }

        return logger;
    }


    public static T CaptureSpan<T>(this ILogger logger, string name, Func<T> func, string type = "CustomSpan", string? subType = null,
        [CallerMemberName] string? callerName = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            return func();
        }

        using var activity = CreateChildActivity(name, callerName);
        activity?.SetTag("span.type", type);
        if (!string.IsNullOrEmpty(subType))
        {
            activity?.SetTag("span.subtype", subType);
        }

        try
        {
            // Returning from inside try keeps the call in the span, which ends only after func
            // returns.
            return func();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Activity.Current flows across awaits, so code inside func sees this span as current, and
    /// nested CaptureSpan calls become its children. The span ends when the awaited task completes.
    /// </summary>
    public static async Task CaptureSpanAsync(this ILogger logger, string name, Func<Task> func, string type = "CustomSpan", string? subType = null,
        [CallerMemberName] string? callerName = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            await func();
            return;
        }

        using var activity = CreateChildActivity(name, callerName);
        activity?.SetTag("span.type", type);
        if (!string.IsNullOrEmpty(subType))
        {
            activity?.SetTag("span.subtype", subType);
        }

        try
        {
            await func();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }
    }

    public static async Task<T> CaptureSpanAsync<T>(this ILogger logger, string name, Func<Task<T>> func, string type = "CustomSpan", string? subType = null,
        [CallerMemberName] string? callerName = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            return await func();
        }

        using var activity = CreateChildActivity(name, callerName);
        activity?.SetTag("span.type", type);
        if (!string.IsNullOrEmpty(subType))
        {
            activity?.SetTag("span.subtype", subType);
        }

        try
        {
            return await func();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Both end-user tags are written only when an activity is current and both values are
    /// non-empty, so a partial identity is never recorded.
    /// </summary>
    public static ILogger SetUserContext(this ILogger logger, string? userId, string? userName)
    {
        var activity = Activity.Current;
        if (activity is null || string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userName)) return logger;
        activity.SetTag("enduser.id", userId);
        activity.SetTag("enduser.name", userName);
        return logger;
    }

    /// <summary>
    /// Starts a server-kind activity around action. If tracingContext holds a header that can be
    /// parsed, that header becomes the parent, linking this work to a remote caller.
    /// </summary>
    public static ILogger CaptureTransaction(this ILogger logger, string name, Action action, string type = "CustomTransaction", TraceContext? tracingContext = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            action();
            return logger;
        }

        using var activity = CreateRootActivity(name, type, tracingContext);
        try
        {
            action();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }

        return logger;
    }

    public static async Task<T> CaptureTransactionAsync<T>(this ILogger logger, string name, Func<Task<T>> func, string type = "CustomTransaction", TraceContext? tracingContext = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            return await func();
        }

        using var activity = CreateRootActivity(name, type, tracingContext);
        try
        {
            return await func();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }
    }

    public static async Task CaptureTransactionAsync(this ILogger logger, string name, Func<Task> func, string type = "CustomTransaction", TraceContext? tracingContext = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            await func();
            return;
        }

        using var activity = CreateRootActivity(name, type, tracingContext);
        try
        {
            await func();
        }
        catch (Exception ex)
        {
            activity?.AddException(ex);
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Unlike the Capture methods, this leaves the returned activity with the caller, and it stays
    /// current until it is passed to StopTransaction. It returns null for an empty name or type, or
    /// when no listener samples the activity.
    /// </summary>
    public static Activity? StartTransaction(this ILogger logger, string name, string type = "CustomTransaction", TraceContext? tracingContext = null)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
        {
            return null;
        }

        return CreateRootActivity(name, type, tracingContext);
    }

    /// <summary>
    /// Disposing stops the activity and makes its parent current again; a null activity is ignored.
    /// </summary>
    public static void StopTransaction(this ILogger logger, Activity? activity) => activity?.Dispose();

    public static TraceContext GetTracingData(this ILogger logger)
    {
        var activity = Activity.Current;
        if (activity is null)
        {
            // With no current activity the context carries null, which CreateRootActivity treats
            // as having no parent.
            return new TraceContext(null);
        }

        // Builds a W3C traceparent string: version 00, the 32-hex-digit trace id, the 16-hex-digit
        // span id, then flags 01 when recorded and 00 otherwise. CreateRootActivity parses this
        // string back into a parent.
        return new TraceContext($"00-{activity.TraceId}-{activity.SpanId}-{(activity.Recorded ? "01" : "00")}");
    }

    // Helper method to create & launch child activity
    private static Activity? CreateChildActivity(string name, string? operationName = null)
    {
        var currentActivity = Activity.Current;
        if (currentActivity is null)
        {
            return default;
        }

        // The child comes from the parent's own source, so it exists only if a listener on that
        // source samples it. By default its parent is the current activity.
        var childActivity = currentActivity.Source.StartActivity(name, ActivityKind.Internal);
        if (childActivity != null && !string.IsNullOrEmpty(operationName))
        {
            // The CallerMemberName value passed in by the public wrappers records which method
            // opened the span.
            childActivity.SetTag("code.function", operationName);
        }

        return childActivity;
    }

    // Helper method to create root activity
    private static Activity? CreateRootActivity(string name, string type, TraceContext? tracingContext)
    {
        ActivityContext parentContext = default;
        if (tracingContext?.TraceData is not null)
        {
            // A header that cannot be parsed leaves parentContext at its default, so the activity
            // starts without a remote parent.
            ActivityContext.TryParse(tracingContext.TraceData, null, out parentContext);
        }

        // Reuses the current source when one exists; otherwise the one shared source, which only
        // yields an activity if a listener is subscribed to that name.
        var activitySource = Activity.Current?.Source ?? ApmActivitySource;
        // Without a parsed parent, StartActivity falls back to Activity.Current as the parent, so
        // a transaction started inside another activity is nested in it rather than starting a new
        // trace.
        var activity = parentContext != default
            ? activitySource.StartActivity(name, ActivityKind.Server, parentContext)
            : activitySource.StartActivity(name, ActivityKind.Server);
        activity?.SetTag("transaction.type", type);
        return activity;
    }
}
