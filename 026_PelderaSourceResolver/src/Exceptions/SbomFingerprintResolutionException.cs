/*
 * Defines a sealed exception that carries only a message.
 */
using System;

namespace Peldera.SourceResolver.Exceptions;

public sealed class SbomFingerprintResolutionException : Exception
{
    public SbomFingerprintResolutionException(string message) : base(message)
    {
    }
}
