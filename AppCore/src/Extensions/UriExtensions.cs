using System;
using System.Collections.Generic;
using System.Linq;


namespace AppCore.Extensions
{
    /// <summary>
    /// Query string parsing for URIs.
    /// </summary>
    public static class UriExtensions
    {
        //https://stackoverflow.com/questions/29147835/convert-url-query-string-to-an-object-in-c-sharp
        public static IDictionary<string, string> GetQueryStringDictionary(this Uri uri)
        {
            if (uri == null)
                return new Dictionary<string, string>();

            var queryString = uri.Query.TrimStart('?');
            if (string.IsNullOrWhiteSpace(queryString))
                return new Dictionary<string, string>();

            // Keys are not unescaped. A part with no '=' has an empty value, and a repeated key
            // keeps its first value.
            return queryString.Split('&')
                .Select(part => part.Split('='))
                .GroupBy(pair => pair[0])
                .ToDictionary(group => group.Key, group => Uri.UnescapeDataString(group.First().ElementAtOrDefault(1) ?? string.Empty));
        }
    }
}
