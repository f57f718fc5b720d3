/*
 * Options that pair the Pub dependency type with the resolver's registered name.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Pub;

public sealed class PubResolveOptions() : ResolveOptions(DependencyType.Pub, nameof(PubDependencyResolver));
