/*
 * Debugger settings. The attributes allow them to be missing, in which case the debugger is
 * disabled and the delay is zero.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.SandboxManagement;

public interface IDebuggerConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool DebuggerEnabled { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 0)]
    int DebuggerDelay { get; }
}
