/*
 * Stack frame abstraction that exposes only the frame's MethodBase.
 */
using System.Reflection;

namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackFrame
    {
        MethodBase GetMethod();
    }
}
