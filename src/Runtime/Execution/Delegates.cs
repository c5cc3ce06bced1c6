/*
 * Callback signatures for the execution layer: provider outcomes, service outcomes keyed by
 * provider name, and per-task notices of errors, progress, text and state changes.
 */
using System;

namespace MelbeMex.Sys.Runtime.Execution
{
    /// <summary>
    /// Provider callbacks pass the provider object itself, whereas the service delegates below
    /// identify the provider only by its name string.
    /// </summary>
    public delegate void ExecutionProviderFailedDelegate(IExecutionProvider provider, IExecutionTask context, string reason);
    public delegate void ExecutionProviderFinishedDelegate(IExecutionProvider provider, IExecutionTask context);
    public delegate void ExecutionProviderNullDelegate();
    public delegate void ExecutionProviderTaskDelegate(object taskContext, IExecutionContext providerContext);
    
    // Execution service delegate(s)
    public delegate void ExecutionServiceFailedDelegate(string provider, IExecutionTask context, string reason);
    public delegate void ExecutionServiceFinishedDelegate(string provider, IExecutionTask context);

    public delegate void ExecutionTaskNotifyDelegate(IExecutionTask sender);
    public delegate void ExecutionTaskNotifyErrorDelegate(IExecutionTask sender, string message, Exception ex);
    /// <summary>
    /// Progress arrives as a plain int, and the signature sets no range for it.
    /// </summary>
    public delegate void ExecutionTaskNotifyProgressDelegate(IExecutionTask sender, int value);
    public delegate void ExecutionTaskNotifyTextDelegate(IExecutionTask sender, string message);
    public delegate void ExecutionTaskStateChangeDelegate(IExecutionTask sender, ExecutionState newState);
}
