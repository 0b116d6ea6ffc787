/*
 * Runs a location search whose only job is to hand the chosen restaurant back to the screen that
 * opened it. The shared search flow comes from FindLocationsViewModelBase, and this class only
 * adjusts a few of its hooks. The search box stays visible and searching by cached address is
 * turned off. A restaurant the base accepts as valid is returned through ReturnResult instead of
 * starting further navigation. Three busy states each get their own loading message.
 */
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.Configuration;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;


namespace AppCore.ViewModels.Vendor

{
    [DoesNotRequireLoading]
    public class GetLocationResultViewModel : FindLocationsViewModelBase, IReturn<BindableRestaurant>
    {
        public GetLocationResultViewModel(IMvxMessenger messenger, 
                                          IBasketService basketService, 
                                          ISearchService searchService, 
                                          IAppConfiguration configuration, 
                                          IUserService userService, 
                                          ILocationService locationService, 
                                          ILogger logger, 
                                          IAnalyticsDispatcher analyticsEngine,
                                          IGeocoder geocoder) : base(messenger, 
                                                                     basketService, 
                                                                     searchService, 
                                                                     configuration, 
                                                                     userService, 
                                                                     locationService, 
                                                                     logger, 
                                                                     analyticsEngine,
                                                                     geocoder)
        {
        }

        /// <summary>
        /// The navigation parameter type declares no members of its own, so InitSubViewModel
        /// receives only what SubViewModelParametersBase carries.
        /// </summary>
        public void Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);
        }

        public override bool HideSearch
        {
            get { return false; }
        }

        public override bool SearchByCachedAddress
        {
            get { return false; }
        }

        /// <summary>
        /// The base calls this only once it has judged the restaurant valid. The restaurant then
        /// becomes this view model's IReturn&lt;BindableRestaurant&gt; result.
        /// </summary>
        protected override void OnValidRestaurantSelected(BindableRestaurant restaurant)
        {
            ReturnResult(restaurant);
        }

        /// <summary>
        /// Each entry pairs a boolean busy property with the localized text to show while it is
        /// true. The lambdas receive the view model under a general type, so they cast back to this
        /// class to reach the properties.
        /// </summary>
        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();

            bindings.Add(vm => ((GetLocationResultViewModel)vm).IsSearchingByAddress, Language.GetText("FindLocations_Loading_SearchByAddress"));
            bindings.Add(vm => ((GetLocationResultViewModel)vm).IsSearchingByLocation, Language.GetText("FindLocations_Loading_SearchByLocation"));
            bindings.Add(vm => ((GetLocationResultViewModel)vm).CheckingDeliveryAvailability, Language.GetText("FindLocationsView_CheckingDeliveryAvailability"));

            return bindings;
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
        }
    }
}
