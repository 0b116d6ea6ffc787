/*
 * Metric recording: begin, end with a success flag, and a settable HttpMessageHandler.
 */
using System.Net.Http;

namespace AppCore.Instrumentation
{
    public interface IInstrumentService
    {
        void BeginRecordingMetric();
        void EndRecordingMetric(bool success);
        void SetMessageHandler(HttpMessageHandler handler);
    }
}
