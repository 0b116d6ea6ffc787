/*
 * Times one operation at a time and publishes the result. BeginRecordingMetric captures a stack
 * trace and starts a stopwatch. EndRecordingMetric stops the stopwatch and passes the messenger,
 * the trace, the elapsed milliseconds and the success flag to PublishMetric on the handler given
 * through SetMessageHandler. SetMessageHandler must be called before End, because End reads the
 * handler.
 */
using System;
using System.Diagnostics;
using MvvmCross.Plugins.Messenger;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Extensions;
using AppCore.Instrumentation.Metrics;

namespace AppCore.Instrumentation
{
    public class InstrumentService : IInstrumentService
    {
        private readonly IMvxMessenger _messenger;
        private readonly IStackTraceProvider _stackTraceProvider;
        private IStackTrace _currentStackTrace;
        private Stopwatch _currentStopWatch;
        /// <summary>
        /// Guards against nested recordings: a second Begin before End throws instead of
        /// overwriting the captured trace and stopwatch.
        /// </summary>
        private bool _isRecording;
        private System.Net.Http.HttpMessageHandler _handler;

        public InstrumentService(IMvxMessenger messenger, IStackTraceProvider stackTraceProvider)
        {
            _messenger = messenger;
            _stackTraceProvider = stackTraceProvider;
        }

        public void BeginRecordingMetric()
        {
            if(_isRecording)
                throw new Exception("Already recording a metric!");

            // The trace is captured before the stopwatch starts, so the time spent building it is
            // not counted.
            _currentStackTrace = _stackTraceProvider.GetStackTrace();

            _isRecording = true;
            _currentStopWatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Calling this without a prior Begin throws a NullReferenceException.
        /// </summary>
        public void EndRecordingMetric(bool success)
        {
            _currentStopWatch.Stop();
            _isRecording = false;
            _handler.PublishMetric(_messenger, _currentStackTrace, _currentStopWatch.ElapsedMilliseconds, success);
        }

        public void SetMessageHandler(System.Net.Http.HttpMessageHandler handler)
        {
            _handler = handler;
        }
    }
}
