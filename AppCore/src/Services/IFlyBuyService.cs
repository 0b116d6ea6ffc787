/*
 * Claims redemption codes and fetches orders for a customer token, and accepts pushed messages and
 * new push tokens of any type.
 */
using System.Threading.Tasks;
using AppCore.Data.Entities;

namespace AppCore.Services
{
    public interface IFlyBuyService
    {
        Task<FlyBuyOrderRedemptionPayload> ClaimRedemptionCodeAsync(string redemptionCode, string customerToken);
        void OnMessageReceived<T>(T data);
        void OnNewPushToken<T>(T token);
        Task FetchOrdersAsync(string customerToken);
    }
}
