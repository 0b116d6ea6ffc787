/*
 * Stack trace abstraction with a frame count and per-index frame lookup.
 */
namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackTrace
    {
        int FrameCount { get; }
        IStackFrame GetFrame(int index);
    }
}
