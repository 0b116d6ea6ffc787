/*
 * Delivers errors as plain text with an optional int close callback, and info as a
 * UserMessagePayload.
 */
using System;
using AppCore.Data.Entities;

namespace AppCore.Messaging
{
    public interface IUserMessageCourier
    {
        void DeliverError(string message, Action<int> onClose = null, bool usePresentingViewControllerForAlerts = false);
        void DeliverInfo(UserMessagePayload payload);
    }
}
