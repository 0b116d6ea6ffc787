/*
 * Wraps one Restaurant so the location lists can bind to it. The read-through getters read the
 * wrapped object each time they are called, so a later change to that Restaurant shows on the next
 * read but raises no change event. Only the favorite flag is stored here and announced to the
 * bound views.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// A restaurant in the location lists. Every member reads through to the wrapped Restaurant,
    /// except IsFavorite, which belongs to the signed-in user and notifies the bound views.
    /// </summary>
    public class BindableRestaurant : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// This is readonly, so each adapter describes the same restaurant for its whole life.
        /// </summary>
        private readonly Restaurant _restaurant;
        private bool _isFavorite;

        /// <summary>
        /// isFavorite defaults to false, so a caller that passes no value gets the restaurant shown
        /// as not a favorite.
        /// </summary>
        public BindableRestaurant(Restaurant restaurant, bool isFavorite = false)
        {
            _restaurant = restaurant;
            _isFavorite = isFavorite;
        }

        public long Id => _restaurant.Id;

        public string Name => _restaurant.Name;

        public double Distance => _restaurant.Distance;

        public IList<string> Attributes => _restaurant.Attributes;

        public IList<RestaurantCustomLabel> Labels => _restaurant.Labels;

        public IList<TimeMode> SupportedTimeModes => _restaurant.SupportedTimeModes;

        public bool IsAvailable => _restaurant.IsAvailable;

        public bool CanDeliver => _restaurant.CanDeliver;

        public bool CanPickup => _restaurant.CanPickup;

        public bool SupportsCurbside => _restaurant.SupportsCurbside;

        public bool SupportsDispatch => _restaurant.SupportsDispatch;

        public bool SupportsDriveThru => _restaurant.SupportsDriveThru;

        public bool SupportsDineIn => _restaurant.SupportsDineIn;

        public bool SupportsNationalMenu => _restaurant.SupportsNationalMenu;

        public bool SupportsOnlineOrdering => _restaurant.SupportsOnlineOrdering;

        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                // No equality check comes first, so setting the same value still raises the event.
                _isFavorite = value;
                RaisePropertyChanged(() => IsFavorite);
            }
        }
    }
}
