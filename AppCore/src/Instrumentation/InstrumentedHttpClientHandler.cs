/*
 * Wraps each HTTP send in a metric recording. It gets an instrument service from the factory,
 * starts recording and forwards the request to the inner IHttpMessageHandler. In finally it ends
 * the recording with the response's success status.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AppCore.Instrumentation
{
    public class InstrumentedHttpClientHandler : HttpMessageHandler
    {
        IHttpMessageHandler _messageHandler;
        InstrumentServiceFactory _instrumentFactory;

        public InstrumentedHttpClientHandler(IHttpMessageHandler messageHandler, InstrumentServiceFactory instrumentFactory)
        {
            _messageHandler = messageHandler;
            _instrumentFactory = instrumentFactory;
        }
    
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Stays false unless a response arrives, so a thrown or cancelled send is recorded as
            // unsuccessful.
            bool success = false;
            var instrumentService = _instrumentFactory.Create();
            try
            {
                instrumentService.BeginRecordingMetric();
                var result = await _messageHandler.Send(request, cancellationToken);
                success = result.IsSuccessStatusCode;
                return result;
            }
            finally
            {
                // Must come before EndRecordingMetric, which publishes through the handler set
                // here.
                instrumentService.SetMessageHandler(this);
                instrumentService.EndRecordingMetric(success);
            }
        }
    }
}
