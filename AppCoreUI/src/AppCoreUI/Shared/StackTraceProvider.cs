/*
 * Wraps System.Diagnostics stack traces behind the IStackTrace and IStackFrame interfaces. The
 * provider captures the current stack, and each adapter forwards frame count, frame lookup and
 * method lookup to the object it wraps. A new frame adapter is built on every GetFrame call.
 */
using AppCore.Instrumentation.Diagnostics;
using System.Diagnostics;

namespace AppCoreUI.Shared
{
    public class StackTraceProvider : IStackTraceProvider
    {
        /// <summary>
        /// Captures the stack at the moment of the call, so this method's own frame is the first
        /// entry.
        /// </summary>
        public IStackTrace GetStackTrace()
        {
            return new StackTraceAdapter(new StackTrace());
        }
    }

    public class StackTraceAdapter : IStackTrace
    {
        private readonly StackTrace _stackTrace;

        public StackTraceAdapter(StackTrace stackTrace)
        {
            _stackTrace = stackTrace;
        }

        public int FrameCount => _stackTrace.FrameCount;

        public IStackFrame GetFrame(int index)
        {
            // The index is passed through unchecked, so an out-of-range index is left to
            // StackTrace.GetFrame.
            return new StackFrameAdapter(_stackTrace.GetFrame(index));
        }
    }

    public class StackFrameAdapter : IStackFrame
    {
        private readonly StackFrame _frame;

        public StackFrameAdapter(StackFrame frame)
        {
            _frame = frame;
        }

        public System.Reflection.MethodBase GetMethod()
        {
            return _frame.GetMethod();
        }
    }
}
