/*
 * Supplies an IStackTrace so stack frames are read through replaceable interfaces.
 */
namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackTraceProvider
    {
        IStackTrace GetStackTrace();
    }
}
