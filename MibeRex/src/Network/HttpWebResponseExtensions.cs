/*
 * Reads an HttpWebResponse body to the end and deserializes it from JSON into the requested type
 * with Json.NET's default settings, disposing the stream and reader afterward; none of the custom
 * converters JsonRestClient applies are used here.
 */
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace MibeRex.Network
{
    public static class HttpWebResponseExtensions
    {
        public static TResponseBody GetResponseBody<TResponseBody>(this HttpWebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            {
                using (var reader = new StreamReader(responseStream))
                {
                    return JsonConvert.DeserializeObject<TResponseBody>(reader.ReadToEnd());
                }
            }
        }
    }
}
