/*
 * Sends JSON requests over HttpClient and wraps each reply in a Response holding either a
 * deserialized payload or an ApiError. The four public verbs all funnel into MakeRequestAsync,
 * which first consults the optional circuit breaker, then takes a client from the factory, adds
 * headers, sends the request and hands the reply to processResponse. DELETE and PUT travel as POST
 * with an override header. HTTP error statuses come back as error responses rather than
 * exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MibeRex.Converters;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;
using Newtonsoft.Json;

namespace MibeRex.Network
{    
    internal class JsonRestClient : IRestClient
    {
        private readonly string _applicationName;
        private readonly string _version;
        private readonly string _deviceId;
        private readonly Func<HttpClient> _httpClientFactory;
        private readonly ICircuitBreaker _circuitBreaker;
        /// <summary>
        /// Last status reported by the breaker, overwritten on every request; stays null when no
        /// breaker was supplied.
        /// </summary>
        private CircuitStatus _currentStatus;
        
        public JsonRestClient(string applicationName, string version, string deviceId, Func<HttpClient> httpClientFactory = null, ICircuitBreaker circuitBreaker = null)
        {
            _applicationName = applicationName;
            _version = version;
            _deviceId = deviceId;
            _circuitBreaker = circuitBreaker;

            // Without a factory, each request gets a newly created HttpClient.
            _httpClientFactory = httpClientFactory ?? (() => new HttpClient());
        }

        public Task<Response<TResponsePayload>> GetAsync<TResponsePayload>(string url)
        {
            return MakeRequestAsync<TResponsePayload>(url, "GET");
        }

        public Task<Response<TResponsePayload>> PostAsync<TResponsePayload>(string url, object payload)
        {
            return MakeRequestAsync<TResponsePayload>(url, "POST", payload);   
        }

        public Task<Response<TResponsePayload>> DeleteAsync<TResponsePayload>(string url)
        {
            return MakeRequestAsync<TResponsePayload>(url, "DELETE");
        }

        public Task<Response<TResponsePayload>> PutAsync<TResponsePayload>(string url, object payload)
        {
            return MakeRequestAsync<TResponsePayload>(url, "PUT", payload);
        }

        private void UpdateNetworkCircuitStatus()
        {
            // With no breaker the status stays null and every request goes ahead; an open circuit
            // stops the request before any network work, carrying the breaker's message.
            _currentStatus = _circuitBreaker?.CheckCircuit();
            if (_currentStatus != null && _currentStatus.IsOpen)
                throw new NetworkCircuitBreakerException(_currentStatus.UserMessage);
        }

        private async Task<Response<TResponsePayload>> MakeRequestAsync<TResponsePayload>(string url,
            string method,
            object payload = null)
        {
            UpdateNetworkCircuitStatus();

            // Only one leading slash is stripped; the rest must be an absolute address, since new
            // Uri(string) throws UriFormatException on a relative string.
            if (url.StartsWith("/")) url = url.Substring(1);
            var uri = new Uri(url);
            
            // The headers below are added to this client's defaults on each call; the default
            // factory makes a fresh client each time, so they do not pile up there.
            var client = _httpClientFactory.Invoke();
            // The real verb goes in X-HTTP-Method-Override and method becomes POST, so PUT and
            // DELETE both take the POST branch below and send a JSON body.
            if (method == "DELETE" || method == "PUT")
            {
                client.DefaultRequestHeaders.Add("X-HTTP-Method-Override", method);
                method = "POST";
            }

            client.DefaultRequestHeaders.Add("User-Agent", _applicationName + "/" + _version);
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            // The device id header is sent only when the id is not blank.
            if (!string.IsNullOrWhiteSpace(_deviceId))
                client.DefaultRequestHeaders.Add("X-Device-Id", _deviceId);

            HttpResponseMessage response;
            // Any method left after the override, which from the public verbs can only be GET,
            // takes the else branch and is sent with no body.
            if (method == "POST")
            {
                // A null payload, as with DELETE, serializes to the JSON text null.
                var json = JsonConvert.SerializeObject(payload);
                // StringContent defaults to text/plain, so the next line replaces its content type
                // with application/json.
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                response = await client.PostAsync(uri, content);
            }
            else
            {
                response = await client.GetAsync(uri);
            }

            return await processResponse<TResponsePayload>(response);
        }

        private async Task<Response<TResponsePayload>> processResponse<TResponsePayload>(HttpResponseMessage response)
        {
            // The body is read as text before the status is checked, so the success and 400
            // branches parse the same string.
            var responseString = await response.Content.ReadAsStringAsync();

            // Any 2xx status is deserialized with the custom converters passed here, which apply
            // wherever their types appear in the payload, however deeply nested.
            if (response.IsSuccessStatusCode)
            {
                var result = JsonConvert.DeserializeObject<TResponsePayload>(responseString,
                    new OloDateTimeConverter(),
                    new DayOfWeekConverter(),
                    new OrderStateConverter(),
                    new ArrivalStateConverter(),
                    new TimeModeConverter(),
                    new DeliveryStateConverter());
                return new Response<TResponsePayload>(result);
            }

            // Only a 400 reply is parsed as an Error body, e.g. num 204 becomes ErrorCode 204,
            // which MellaniaApiException then treats as customer friendly. A body that
            // deserializes to null yields code 0 and a null message; a body that is not valid JSON
            // makes Json.NET throw.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var apiError = JsonConvert.DeserializeObject<Error>(responseString);
                return new Response<TResponsePayload>(new ApiError((ErrorCode)(apiError?.Number ?? 0),
                    apiError?.Message,
                    response.RequestMessage.RequestUri,
                    response.RequestMessage.Method,
                    response.StatusCode));
            }

            // Every other non-success status, such as 404 or 500, maps to MellaniaInternalError
            // with no message, keeping the request URI, method and status for diagnosis.
            return new Response<TResponsePayload>(
                new ApiError(ErrorCode.MellaniaInternalError,
                    null,
                    response.RequestMessage.RequestUri,
                    response.RequestMessage.Method,
                    response.StatusCode));
        }
    }
}
