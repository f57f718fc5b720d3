/*
 * Await blocks the calling thread until the task ends, and rethrows its exception unwrapped rather
 * than as an AggregateException.
 */
namespace Peldera.Infra;

public static class TaskExtensions
{
    public static void Await(this Task task) => task.GetAwaiter().GetResult();

    public static T Await<T>(this Task<T> task) => task.GetAwaiter().GetResult();

    public static Task<T> ToTask<T>(this T value) => Task.FromResult(value);
}
