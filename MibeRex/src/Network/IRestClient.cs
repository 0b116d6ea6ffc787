using MibeRex.Responses;
using System.Threading.Tasks;

namespace MibeRex.Network
{
    /// <summary>
    /// A generic abstraction over a RESTful client with operations that POST, GET, DELETE and PUT
    /// </summary>
    internal interface IRestClient
    {
        /// <summary>
        /// HTTP GET 
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the expected response contents</typeparam>
        /// <param name="url">Absolute address of the resource, built on the client's base URL</param>
        Task<Response<TResponsePayload>> GetAsync<TResponsePayload>(string url);

        /// <summary>
        /// HTTP POST
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the expected response contents</typeparam>
        /// <param name="url">Absolute address of the resource, built on the client's base URL</param>
        /// <param name="payload">POST body</param>
        Task<Response<TResponsePayload>> PostAsync<TResponsePayload>(string url, object payload);

        /// <summary>
        /// HTTP DELETE
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the expected response contents</typeparam>
        /// <param name="url">Absolute address of the resource, built on the client's base URL</param>
        Task<Response<TResponsePayload>> DeleteAsync<TResponsePayload>(string url);

        /// <summary>
        /// HTTP PUT 
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the expected response contents</typeparam>
        /// <param name="url">Absolute address of the resource, built on the client's base URL</param>
        /// <param name="payload">PUT body</param>
        Task<Response<TResponsePayload>> PutAsync<TResponsePayload>(string url, object payload);
    }
}
