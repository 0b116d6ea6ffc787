using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppCore.Instrumentation;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Sends requests over the platform's HTTP stack; one handler serves every request.
    /// </summary>
    public class DroidHttpMessageHandler : IHttpMessageHandler
    {
        private readonly HttpMessageInvoker _invoker = new HttpMessageInvoker(new HttpClientHandler());

        public Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return _invoker.SendAsync(request, cancellationToken);
        }
    }
}
