/*
 * Pairs an object's content stream with its stated content length.
 */
using System.IO;

namespace Peldera.Collectors.Storage.Abstractions;

public record StorageObject
{
    public Stream Content { get; init; }
    public long ContentLength { get; init; }
}
