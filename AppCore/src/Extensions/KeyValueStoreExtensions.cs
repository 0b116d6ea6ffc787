using MibeRex.Entities;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Messaging.Messages;
using MvvmCross.Plugins.Messenger;

namespace AppCore.Extensions
{
	public static class KeyValueStoreExtensions
	{
		/// <summary>
		/// Convenience method for retrieving the most
		/// recent order from the store.
		/// </summary>
		public static OrderStatus GetMostRecentOrder(this IKeyValueStore keyValueStore) =>
			keyValueStore.Get<OrderStatus>(KeyValuePair.StoreKey.MostRecentOrder);

		/// <summary>
		/// Convenience method to handle updating the order 
		/// and notifying any subscribers of the change.
		/// </summary>
		public static void UpdateMostRecentOrder(this IKeyValueStore keyValueStore, OrderStatus order, IMvxMessenger messenger, bool updateMostRecentOrder = false)
		{
			// A null order clears the stored entry instead of storing null.
			if (order == null)
				keyValueStore.Remove(KeyValuePair.StoreKey.MostRecentOrder);
			else
				keyValueStore.Store(KeyValuePair.StoreKey.MostRecentOrder, order);
			// Subscribers are notified on both removal and update, and they receive the same
			// order, possibly null, along with the flag.
			messenger.Publish(new MostRecentOrderChangedMessage(keyValueStore, order, updateMostRecentOrder));
		}
	}

}
