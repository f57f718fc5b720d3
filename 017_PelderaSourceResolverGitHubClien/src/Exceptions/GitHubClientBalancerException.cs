/*
 * Exception raised by the balancer, as when GetClient finds no clients; both constructors only
 * pass the message and any inner exception on to Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.GitHubClientBalancer.Exceptions
{
    [ExcludeFromCodeCoverage]
    public sealed class GitHubClientBalancerException : Exception
    {
        public GitHubClientBalancerException(string message) : base(message)
        {
        }

        public GitHubClientBalancerException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
