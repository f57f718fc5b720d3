/*
 * Marker interface that adds nothing to ITextTreeRow; it types the rows that the Gradle parser
 * yields.
 */
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Gradle.Models;

public interface IGradleTextTreeRow : ITextTreeRow
{
}
