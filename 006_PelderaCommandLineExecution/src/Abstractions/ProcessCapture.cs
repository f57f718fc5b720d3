/*
 * Value type with two flags saying whether a run's error and output streams are wanted. It has one
 * factory for each of the four combinations and keeps a text form, built once, for log messages.
 */
namespace Peldera.CommandLineExecution.Abstractions;

public readonly struct ProcessCapture
{
    private readonly string? _stringRepresentation;
    
    public bool CaptureError { get; }
    
    public bool CaptureOutput { get; }

    public ProcessCapture(bool captureError, bool captureOutput)
    {
        CaptureError  = captureError;
        CaptureOutput = captureOutput;

        // With both flags set this reads "CaptureError | CaptureOutput"; default(ProcessCapture)
        // never runs this constructor, so its ToString falls back to "NoCapture".
        _stringRepresentation = 
            (CaptureError ? "CaptureError" : "") + 
            (CaptureError && CaptureOutput ? " | " : "") + 
            (CaptureOutput ? "CaptureOutput" : "");
    }
    
    public static ProcessCapture Output() => new(false, true);
    
    public static ProcessCapture Error() => new(true, false);
    
    public static ProcessCapture Both() => new(true, true);
    
    public static ProcessCapture None() => new(false, false);

    public override string ToString() => _stringRepresentation ?? "NoCapture";
}
