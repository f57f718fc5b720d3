/*
 * Adds CocoaPods operations to environment reporting: checking the tool is usable and generating
 * Podfile.lock in a directory.
 */
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.CocoaPods.CommandExecutor;

public interface ICocoaPodsCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    Task<bool> IsCocoaPodsAvailable();
    Task GeneratePodfileLock(string workingDirectory);
}
