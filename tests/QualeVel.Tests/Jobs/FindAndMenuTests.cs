/*
 * Drives the app end to end through an AppSession, from starting an order and finding a restaurant
 * to opening its menu, its details and the legal pages. Each test starts a session, runs view
 * model commands by name, answers each dialog right after the command that raises it, and asserts
 * on view model state, the session's server records and the presenter's stack. The private helpers
 * at the bottom chain the common paths: home to order setup, order setup to the restaurant search,
 * and a search near a ZIP to a menu. A view model is read only after LoadedAsync or an Until has
 * seen its data arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.Configuration;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Views;
using MibeRex.Entities;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace QualeVel.Tests.Jobs
{
    /// <summary>
    /// Starting an order, finding a restaurant, its details, notify-when-open, browsing a menu and
    /// the legal pages (J1-J5, J24).
    /// </summary>
    public class FindAndMenuTests
    {
        /// <summary>
        /// Order setup opened from the closest restaurant starts as Pickup and ASAP. The test
        /// changes both, then checks that the menu screen's handoff selection carries the new
        /// choices.
        /// </summary>
        [Fact]
        public async Task J1_StartAnOrderAtTheClosestRestaurantForCurbsideLaterAndGoToItsMenu()
        {
            // await using disposes the session when the test ends, also when an assertion throws,
            // so no session outlives its test.
            await using var app = await AppSession.StartAsync();
            var setup = await OpenOrderSetupAtClosestAsync(app);
            Assert.Equal(1001, setup.Vendor.Id);
            Assert.Equal(DeliveryMode.Pickup, setup.CurrentDeliveryMode);
            Assert.Equal(TimeMode.ASAP, setup.CurrentTimeMode);

            await app.RunAsync(nameof(OrderSetupViewModel.SetDeliveryModeCommand));
            // Answer runs after RunAsync has returned, so the picker the command opened is the
            // dialog being answered; the item is found by its visible label.
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Curbside")));
            // The delivery mode changes only after the dialog is answered, so the test waits for
            // it rather than asserting at once.
            await AppSession.Until(() => setup.CurrentDeliveryMode == DeliveryMode.Curbside, "curbside chosen");

            // Midnight today plus one day plus 12 hours, which is noon tomorrow: a scheduled time
            // inside the restaurant's hours.
            var wanted = DateTime.Today.AddDays(1).AddHours(12);
            await app.RunAsync(nameof(OrderSetupViewModel.SetTimeWantedCommand));
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Schedule for later")));
            // Two dialogs come in turn: the time-mode picker, then the date dialog. This second
            // Answer must follow the first.
            Answer(dialog =>
            {
                dialog.SetDate(wanted);
                dialog.Click(DialogButtonType.Positive);
            });
            // An exact DateTime comparison, so the date dialog must keep noon to the tick.
            await AppSession.Until(() => setup.CurrentTimeWanted == wanted, "the time chosen");

            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Assert.Equal(1001, (await LoadedAsync(app.WaitFor<VendorMenuViewModel>())).Restaurant.Id);

            // The setup screen is gone by now, so the choices are read from the IStateManager
            // resolved through Mvx. A scheduled time shows up there as TimeMode.Advance.
            var handoff = Mvx.Resolve<IStateManager>().CurrentHandoffSelection;
            Assert.Equal(DeliveryMode.Curbside, handoff.DeliveryMode);
            Assert.Equal(TimeMode.Advance, handoff.TimeMode);
            Assert.Equal(wanted, handoff.TimeWanted);
        }

        [Fact]
        public async Task J2_FindARestaurantNearbyAndByAddressAndOpenItsMenu()
        {
            await using var app = await AppSession.StartAsync();
            // Returns once the first search, run from the device's location, has finished.
            var find = await OpenFindLocationsAsync(app);

            // The first search runs from the device's location (near Downtown).
            await AppSession.Until(() => find.FilteredRestaurants?.Count > 0, "the nearby restaurants");
            Assert.Equal(1001, find.FilteredRestaurants.First().Id);

            // The address is set on the view model directly, as a bound text field would set it,
            // before the search command reads it.
            find.Address = "75 Promenade Street, Brooklyn, NY 11201";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            await AppSession.Until(() => find.FilteredRestaurants?.Count > 0, "the restaurants near the address");
            // Restaurants taking orders come first, then the nearest to the address.
            Assert.Equal(new long[] { 1003, 1001, 1002 }, find.FilteredRestaurants.Select(r => r.Id));

            // The restaurant object is the command's parameter; Single fails the test if the id is
            // not listed exactly once.
            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single(r => r.Id == 1002));
            Assert.Equal("Midtown", (await LoadedAsync(app.WaitFor<VendorMenuViewModel>())).Restaurant.Name);
        }

        [Fact]
        public async Task J3_RestaurantDetailsCallFavouriteAndShowOnTheMap()
        {
            await using var app = await AppSession.StartAsync();
            // Favourites belong to a user, so the test signs in first; the server's user record is
            // checked further down.
            await AppSession.SignInAsync();
            await OpenMenuAsync(app, 1001);

            await app.RunAsync(nameof(VendorMenuViewModel.ShowInfoCommand));
            var info = await LoadedAsync(app.WaitFor<VendorInfoViewModel>());
            Assert.Equal("Downtown", info.Restaurant.Name);
            // Takes the Business calendar and the one line listed for Monday; Single fails if
            // either is missing or repeated.
            Assert.Equal("Open all day", info.Hours.Single(hours => hours.Type == CalendarType.Business).Days[DayOfWeek.Monday].Single());
            Assert.False(info.IsFavorite);

            await app.RunAsync(nameof(VendorInfoViewModel.CallLocationCommand));
            // The call command starts an activity with a tel: URI. The session's context records
            // started activities, so the last one is the one just started.
            Assert.Equal("tel:2125550101", app.Context.StartedActivities.Last().Data);

            // The handler is attached before the toggle so that the IsFavorite change notification
            // a bound view needs is captured.
            var raised = new System.Collections.Generic.List<string>();
            info.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            var user = app.Server.Users.Single(u => u.EmailAddress == "jordan@example.com");
            await app.RunAsync(nameof(VendorInfoViewModel.UpdateFavoriteLocationCommand));
            // Waits until both IsFavorite is set and the update flag has cleared, so the server's
            // list is final before it is checked.
            await AppSession.Until(() => info.IsFavorite && !info.IsUpdatingFavoriteLocation, "the favourite saved");
            Assert.Contains(user.FaveLocations, f => f.VendorId == 1001);
            Assert.Contains(nameof(VendorInfoViewModel.IsFavorite), raised);

            // The same command a second time removes the favourite; it works as a toggle.
            await app.RunAsync(nameof(VendorInfoViewModel.UpdateFavoriteLocationCommand));
            await AppSession.Until(() => !info.IsFavorite && !info.IsUpdatingFavoriteLocation, "the favourite removed");
            Assert.DoesNotContain(user.FaveLocations, f => f.VendorId == 1001);

            await app.RunAsync(nameof(VendorInfoViewModel.ShowLocationCommand));
            var map = await LoadedAsync(app.WaitFor<VendorLocationViewModel>());
            // The map shows exactly one entity, the restaurant whose details were open.
            Assert.Equal(1001, map.MapEntities.Single().Id);
        }

        // A locations entry, as a white-label menu may have, lists the restaurants and shows the
        // picked one's details with Show menu, even when it takes orders.
        [Fact]
        public async Task ALocationsMenuEntryShowsTheRestaurantsDetailsWithShowMenu()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            // Passes false as the command's parameter, as the home paths in the helpers below do.
            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            // The menu item is built in code with an empty second argument and OrderAhead mode, so
            // no configured menu is needed.
            await app.RunAsync(nameof(HomeViewModel.MenuItemSelectedCommand), new LocationsMenuItem("Locations", "", OrderMode.OrderAhead));
            var find = await NearbyListedAsync(app);

            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single(r => r.Id == 1001));
            var info = await LoadedAsync(app.WaitFor<VendorInfoViewModel>());
            // The details offer Show menu even though restaurant 1001 takes orders.
            Assert.True(info.DisplayShowMenuItem);
            await app.RunAsync(nameof(VendorInfoViewModel.ShowMenuCommand));
            Assert.Equal(1001, (await LoadedAsync(app.WaitFor<VendorMenuViewModel>())).Restaurant.Id);
        }

        [Fact]
        public async Task J4_AskToBeNotifiedWhenOrderingOpens()
        {
            await using var app = await AppSession.StartAsync();
            var menu = await OpenMenuAsync(app, 1003);
            // Restaurant 1003 is not taking orders, which is what makes the notify path available.
            Assert.False(menu.Restaurant.IsAvailable);

            await app.RunAsync(nameof(VendorMenuViewModel.ShowNotifyOrderingAvailableCommand));
            var notify = await LoadedAsync(app.WaitFor<NotifyOrderingAvailableViewModel>());
            // Nobody is signed in, so nothing is prefilled; the test further down shows the
            // signed-in case.
            Assert.Null(notify.Email);

            var notified = false;
            // The handler is attached before the command runs, otherwise a success raised during
            // RunAsync would be missed.
            notify.OnNotifySuccess += (sender, e) => notified = true;
            // The padding is deliberate: the request is asserted below with the spaces trimmed.
            notify.Email = " casey@example.com ";
            await app.RunAsync(nameof(NotifyOrderingAvailableViewModel.NotifyCommand));
            await AppSession.Until(() => notified, "the notify request");
            // Single also proves that exactly one request reached the server. The request's fields
            // are read by name and cast.
            var request = app.Server.OrderingAvailableRequests.Single();
            Assert.Equal(1003, (long)request["vendorid"]);
            Assert.Equal("casey@example.com", (string)request["emailaddress"]);
        }

        [Fact]
        public async Task J5_BrowseAMenuCategoryAndOpenAProduct()
        {
            await using var app = await AppSession.StartAsync();
            var menu = await OpenMenuAsync(app, 1001);
            // The categories keep the order the menu lists them in.
            Assert.Equal(new[] { "Coffee & Tea", "Sandwiches", "Bakery" }, menu.Categories.Select(c => c.Name));
            var sandwiches = menu.Categories.Single(c => c.Name == "Sandwiches");
            Assert.Equal("Made to order.", sandwiches.Description);
            // Assert.Single fails on zero or several images and returns the only one, whose group
            // name is then checked.
            Assert.Equal("mobile-app", Assert.Single(sandwiches.Images).GroupName);

            await app.RunAsync(nameof(VendorMenuViewModel.SelectCategoryCommand), sandwiches);
            var category = await LoadedAsync(app.WaitFor<CategoryViewModel>());
            Assert.Equal(new[] { "Build Your Own Sandwich", "Grilled Cheese" }, category.Category.Products.Select(p => p.Name));
            Assert.True(category.HasDisclaimers);

            // Index 1 is Grilled Cheese, given the product order asserted just above.
            await app.RunAsync(nameof(CategoryViewModel.SelectProductCommand), category.Category.Products[1]);
            var product = await LoadedAsync(app.WaitFor<ProductViewModel>());
            Assert.Equal("Grilled Cheese", product.Product.Name);
        }

        [Fact]
        public async Task J24_ReadTheLegalPagesFromTheMainMenu()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            // The drawer is resolved from the Mvx container and opened, which puts the main menu
            // view model up.
            Mvx.Resolve<MainMenuDrawer>().Open();
            var mainMenu = app.WaitFor<MainMenuViewModel>();

            await app.RunAsync(nameof(MainMenuViewModel.MenuItemSelectedCommand), mainMenu.MenuItems.Single(i => i.Text == "Privacy & Agreements"));
            var subMenu = app.WaitFor<SubMenuViewModel>();
            Assert.Equal("Privacy & Agreements", subMenu.Title);
            Assert.Equal(new[] { "User Agreement", "Privacy Policy", "Online Tracking Opt Out Guide", "Open Source Licenses" }, subMenu.MenuItems.Select(i => i.Text));

            await app.RunAsync(nameof(SubMenuViewModel.MenuItemSelectedCommand), subMenu.MenuItems.Single(i => i.Text == "Privacy Policy"));
            // The privacy page is loaded from a URL and has no local content.
            var policy = app.WaitFor<WebViewModel>();
            Assert.Equal("https://samplecafe.example/privacy-policy?restrictedFlow=true", policy.Url);
            Assert.Null(policy.LocalContent);
            // Closing the web page returns to the same submenu, so subMenu is still the right
            // object to select from further down.
            await app.RunAsync(nameof(WebViewModel.CloseCommand));
            app.WaitFor<SubMenuViewModel>();

            await app.RunAsync(nameof(SubMenuViewModel.MenuItemSelectedCommand), subMenu.MenuItems.Single(i => i.Text == "Open Source Licenses"));
            var licenses = app.WaitFor<WebViewModel>();
            Assert.Equal("Open Source Licenses", licenses.Title);
            // The licence page shows LicenseInfo.txt from the Assets folder beside the test
            // binaries, compared as full text.
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "LicenseInfo.txt")), licenses.LocalContent);
        }

        [Fact]
        public async Task OrderSetupRefusesAScheduledOrderWithoutATimeOrAtATimeTheRestaurantIsClosed()
        {
            // Midtown is the closest restaurant here; it is open 07:00 to 21:00.
            await using var app = await AppSession.StartAsync(40.7549, -73.9840);
            // These coordinates make Midtown (1002) the closest restaurant instead of Downtown.
            var setup = await OpenOrderSetupAtClosestAsync(app);
            Assert.Equal(1002, setup.Vendor.Id);

            await app.RunAsync(nameof(OrderSetupViewModel.SetTimeWantedCommand));
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Schedule for later")));
            // Cancelling the date dialog leaves the order scheduled for later but with no time,
            // which Continue then refuses.
            Answer(dialog => dialog.Click(DialogButtonType.Negative));
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Answer(dialog =>
            {
                Assert.Equal("Please choose a time for your scheduled order.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });

            // Tomorrow at 22:00 is after Midtown's 21:00 close, so the availability check refuses
            // it.
            await ScheduleAsync(app, DateTime.Today.AddDays(1).AddHours(22));
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Answer(dialog =>
            {
                Assert.Equal("Midtown does not offer Pickup at the selected time.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            // Waits for the check to finish, then proves the presenter did not move off the setup
            // screen.
            await AppSession.Until(() => !setup.IsUpdatingOrderSetup, "the refusal");
            Assert.Same(setup, app.Presenter.CurrentViewModel);

            // Noon tomorrow falls inside 07:00 to 21:00, so this time Continue reaches Midtown's
            // menu.
            await ScheduleAsync(app, DateTime.Today.AddDays(1).AddHours(12));
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Assert.Equal(1002, (await LoadedAsync(app.WaitFor<VendorMenuViewModel>())).Restaurant.Id);
        }

        [Fact]
        public async Task OrderSetupShowsAFailedAvailabilityCheckAndStaysOnTheScreen()
        {
            await using var app = await AppSession.StartAsync();
            var setup = await OpenOrderSetupAtClosestAsync(app);
            // With the server stopped, the availability check on Continue fails and the user sees
            // the generic error.
            await app.StopServerAsync();

            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Answer(dialog =>
            {
                Assert.Equal("Something went wrong. Please try again.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            await AppSession.Until(() => !setup.IsUpdatingOrderSetup, "the failed check");
            Assert.Same(setup, app.Presenter.CurrentViewModel);
        }

        [Fact]
        public async Task OrderSetupRefusesADeliveryAddressThatIsIncompleteOrOutsideTheDeliveryArea()
        {
            await using var app = await AppSession.StartAsync();
            var setup = await OpenOrderSetupAtClosestAsync(app);
            await app.RunAsync(nameof(OrderSetupViewModel.SetDeliveryModeCommand));
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Delivery")));
            await AppSession.Until(() => setup.CurrentDeliveryMode == DeliveryMode.Delivery, "delivery chosen");

            // The street address is left empty, so Continue refuses before any delivery-area
            // check.
            setup.City = "New York";
            setup.ZipCode = "10018";
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Answer(dialog =>
            {
                Assert.Equal("Please enter a valid street address.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });

            // A complete address, but one outside the delivery area.
            setup.StreetAddress = "250 West 40th Street";
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            Answer(dialog =>
            {
                Assert.Equal("This address is outside the delivery area.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            await AppSession.Until(() => !setup.IsUpdatingOrderSetup, "the refusal");
            Assert.Same(setup, app.Presenter.CurrentViewModel);

            // An address inside the area, so Continue goes through and the menu opens.
            setup.StreetAddress = "20 Exchange Place";
            setup.ZipCode = "10005";
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            await LoadedAsync(app.WaitFor<VendorMenuViewModel>());
            var address = Mvx.Resolve<IStateManager>().CurrentHandoffSelection.Address;
            // A tuple compares the street and the ZIP in one assertion.
            Assert.Equal(("20 Exchange Place", "10005"), (address.StreetAddress, address.ZipCode));
        }

        [Fact]
        public async Task FindLocationsListsOnlyRestaurantsOfferingTheHandoffAndRefusesOneClosedAtTheTime()
        {
            await using var app = await AppSession.StartAsync();
            await StartNewOrderAsync(app);
            // 22:00 tomorrow, which is after Midtown's closing time, so the search runs for a
            // scheduled Pickup.
            await ScheduleAsync(app, DateTime.Today.AddDays(1).AddHours(22));
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            var find = await NearbyListedAsync(app);

            // An address that matches nothing brings up a dialog instead of an empty list.
            find.Address = "Nowhere Lane, Springfield";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            Answer(dialog =>
            {
                Assert.Equal("No locations were found.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });

            // Brooklyn Heights takes no scheduled orders, so it is left out.
            find.Address = "11201";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            // Midtown is still listed though it is closed at 22:00; the refusal comes only when it
            // is selected.
            Assert.Equal(new long[] { 1001, 1002 }, find.FilteredRestaurants.Select(r => r.Id));

            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single(r => r.Id == 1002));
            Answer(dialog =>
            {
                Assert.Equal("Midtown does not offer Pickup at the selected time.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            Assert.Same(find, app.Presenter.CurrentViewModel);

            // A tap that comes while the refused selection is still winding down is ignored, as on
            // the device, and the user taps again.
            var downtown = find.FilteredRestaurants.Single(r => r.Id == 1001);
            // Taps up to five times, each time waiting up to 500 ms for the menu; the loop stops
            // as soon as WaitFor returns a menu instead of null.
            for (var taps = 0; taps < 5 && app.Presenter.WaitFor<VendorMenuViewModel>(TimeSpan.FromMilliseconds(500)) == null; taps++)
                await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), downtown);
            Assert.Equal(1001, (await LoadedAsync(app.WaitFor<VendorMenuViewModel>())).Restaurant.Id);
        }

        [Fact]
        public async Task FindLocationsForADeliverySearchesNearTheAddressAndRefusesARestaurantNotDeliveringThere()
        {
            await using var app = await AppSession.StartAsync();
            // A delivery order started from the home menu, not from the closest restaurant,
            // continues to the restaurant search.
            await ContinueToDeliverAsync(app, "250 West 40th Street", "10018");

            var find = app.WaitFor<FindLocationsViewModel>();
            // A delivery search runs near the order's address, so the search box is hidden.
            Assert.True(find.HideSearch);
            // Only Downtown delivers at all.
            await AppSession.Until(() => find.FilteredRestaurants?.Count > 0, "the restaurants near the address");
            Assert.Equal(1001, find.FilteredRestaurants.Single().Id);

            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single());
            Answer(dialog =>
            {
                // Downtown delivers, but not to this address, so selecting it is refused and the
                // search stays current.
                Assert.Equal("This address is outside the delivery area. Please change your selection.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            Assert.Same(find, app.Presenter.CurrentViewModel);
        }

        [Fact]
        public async Task FindLocationsForADeliveryNoRestaurantServesSaysSoAndGoesBackToOrderSetup()
        {
            await using var app = await AppSession.StartAsync();
            // An address that no restaurant delivers to.
            var setup = await ContinueToDeliverAsync(app, "1 Battery Place", "10004");

            var find = app.WaitFor<FindLocationsViewModel>();
            Answer(dialog =>
            {
                Assert.Equal("No locations offer delivery to this address.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            // WaitFor returns the same setup instance, so the search went back to the existing
            // screen rather than opening a new one.
            Assert.Same(setup, app.WaitFor<OrderSetupViewModel>());
            // The search's loading flag is cleared after it goes back.
            Assert.False(find.IsLoading);
        }

        [Fact]
        public async Task FindLocationsFarFromEveryRestaurantFinishesItsSearchWithNothingListed()
        {
            // Los Angeles: no restaurant is within reach.
            await using var app = await AppSession.StartAsync(34.0522, -118.2437);
            await StartNewOrderAsync(app);
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));

            var find = app.WaitFor<FindLocationsViewModel>();
            // Once loading ends, the background flag is off too and the filtered list stays null,
            // not an empty list.
            await AppSession.Until(() => !find.IsLoading, "the first search");
            Assert.False(find.IsSearchingInBackground);
            Assert.Null(find.FilteredRestaurants);
        }

        [Fact]
        public async Task FindLocationsFilterKeepsOnlyRestaurantsWithAChosenOption()
        {
            await using var app = await AppSession.StartAsync();
            var find = await OpenFindLocationsAsync(app);
            find.Address = "11201";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            // All three restaurants are within reach of this ZIP.
            Assert.Equal(3, find.FilteredRestaurants.Count);

            await app.RunAsync(nameof(FindLocationsViewModel.FilterResultsCommand));
            var filter = app.WaitFor<LocationFilterViewModel>();
            // Every option starts out selected.
            Assert.All(filter.FilterOptions, option => Assert.True(option.IsSelected));
            Assert.Contains(filter.FilterOptions, option => option.Name == "Dine-in");
            // Toggles off every option except Outdoor Seating; of the three restaurants, only
            // Downtown (1001) is then left.
            foreach (var option in filter.FilterOptions.Where(option => option.Name != "Outdoor Seating"))
                await app.RunAsync(nameof(LocationFilterViewModel.ToggleOptionCommand), option);
            await app.RunAsync(nameof(LocationFilterViewModel.ContinueCommand));

            // Continue returns to the same search instance, now with the filter on.
            Assert.Same(find, app.WaitFor<FindLocationsViewModel>());
            Assert.True(find.IsFilterActive);
            Assert.Equal(1001, find.FilteredRestaurants.Single().Id);
        }

        [Fact]
        public async Task FindLocationsMarksAFavouriteFromTheDetailsAndListsItFirstForTheSignedInUser()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var find = await OpenFindLocationsAsync(app);
            find.Address = "11201";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            // The order before any favourite: taking orders first, then by distance.
            Assert.Equal(new long[] { 1003, 1001, 1002 }, find.FilteredRestaurants.Select(r => r.Id));

            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single(r => r.Id == 1002));
            await LoadedAsync(app.WaitFor<VendorMenuViewModel>());
            await app.RunAsync(nameof(VendorMenuViewModel.ShowInfoCommand));
            var info = await LoadedAsync(app.WaitFor<VendorInfoViewModel>());
            await app.RunAsync(nameof(VendorInfoViewModel.UpdateFavoriteLocationCommand));
            await AppSession.Until(() => info.IsFavorite && !info.IsUpdatingFavoriteLocation, "the favourite saved");
            // Closes the details, then the menu, to return to the search.
            await app.RunAsync(nameof(VendorInfoViewModel.CloseCommand));
            await app.RunAsync(nameof(VendorMenuViewModel.CloseCommand));

            Assert.Same(find, app.WaitFor<FindLocationsViewModel>());
            // The favourite made in the details shows on the listed restaurant.
            Assert.True(find.FilteredRestaurants.Single(r => r.Id == 1002).IsFavorite);
            // The filter runs again on the same results, which keep the favourite.
            await app.RunAsync(nameof(FindLocationsViewModel.FilterResultsCommand));
            app.WaitFor<LocationFilterViewModel>();
            await app.RunAsync(nameof(LocationFilterViewModel.ContinueCommand));
            Assert.Same(find, app.WaitFor<FindLocationsViewModel>());
            Assert.True(find.FilteredRestaurants.Single(r => r.Id == 1002).IsFavorite);
            // The search runs again with the address still set. The favourite Midtown now comes
            // first, ahead of 1003 and 1001 in their earlier order.
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            Assert.Equal(new long[] { 1002, 1003, 1001 }, find.FilteredRestaurants.Select(r => r.Id));
        }

        [Fact]
        public async Task NotifyWhenOrderingOpensRefusesAnInvalidEmailAndPrefillsTheSignedInUsersOne()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            await OpenMenuAsync(app, 1003);
            await app.RunAsync(nameof(VendorMenuViewModel.ShowNotifyOrderingAvailableCommand));
            var notify = await LoadedAsync(app.WaitFor<NotifyOrderingAvailableViewModel>());
            // The signed-in user's email is prefilled.
            Assert.Equal("jordan@example.com", notify.Email);

            // No @ sign, so validation refuses it before any request is sent.
            notify.Email = "jordan.example.com";
            await app.RunAsync(nameof(NotifyOrderingAvailableViewModel.NotifyCommand));
            Answer(dialog =>
            {
                Assert.Equal("Please enter a valid email address.", dialog.Message);
                dialog.Click(DialogButtonType.Positive);
            });
            // No request reached the server.
            Assert.Empty(app.Server.OrderingAvailableRequests);
        }

        [Fact]
        public async Task J25_AMenuLinkOpensThatRestaurantsMenuOnAClearedStack()
        {
            await using var app = await AppSession.StartAsync();
            // Waits for the home screen before the link arrives, so the app is running when it
            // comes in.
            app.WaitFor<HomeViewModel>();

            // Android starts the app's link activity with a link in its scheme.
            new LinkActivity().OnNewIntent(new Intent(Intent.ActionView, "qualevel://menu/sample-cafe-midtown"));

            var menu = app.WaitFor<VendorMenuViewModel>();
            // The linked restaurant loads after the menu view model appears, so the test waits for
            // it.
            await AppSession.Until(() => menu.Restaurant != null, "the linked restaurant");
            Assert.Equal(1002, menu.Restaurant.Id);
            // The stack holds only the menu: the home screen is gone.
            Assert.Same(menu, Assert.Single(app.Presenter.Stack));
        }

        /// <summary>
        /// Expects order setup to be the current view model; the cast below throws otherwise. It
        /// schedules the order for the given time and waits until setup reports that exact time.
        /// </summary>
        private static async Task ScheduleAsync(AppSession app, DateTime wanted)
        {
            await app.RunAsync(nameof(OrderSetupViewModel.SetTimeWantedCommand));
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Schedule for later")));
            Answer(dialog =>
            {
                dialog.SetDate(wanted);
                dialog.Click(DialogButtonType.Positive);
            });
            var setup = (OrderSetupViewModel)app.Presenter.CurrentViewModel;
            await AppSession.Until(() => setup.CurrentTimeWanted == wanted, "the time chosen");
        }

        /// <summary>
        /// Waits on LoadingSuccessful, labelled with the type name, for example
        /// "VendorMenuViewModel loaded", and returns the same instance so calls can chain.
        /// </summary>
        private static async Task<TViewModel> LoadedAsync<TViewModel>(TViewModel viewModel) where TViewModel : ViewModelBase
        {
            await AppSession.Until(() => viewModel.LoadingSuccessful, typeof(TViewModel).Name + " loaded");
            return viewModel;
        }

        /// <summary>
        /// Hands the dialog the session reports to the answer action; it is called only after the
        /// command that shows a dialog.
        /// </summary>
        private static void Answer(Action<AlertDialog> answer)
        {
            answer(AppSession.Dialog());
        }

        /// <summary>
        /// Opens order setup at the closest restaurant. It waits for ClosestLocation first, because
        /// before then there is no restaurant for ShowClosestLocationCommand to open.
        /// </summary>
        private static async Task<OrderSetupViewModel> OpenOrderSetupAtClosestAsync(AppSession app)
        {
            var home = app.WaitFor<HomeViewModel>();
            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            await AppSession.Until(() => home.ClosestLocation != null, "the closest restaurant");
            await app.RunAsync(nameof(HomeViewModel.ShowClosestLocationCommand));
            return await LoadedAsync(app.WaitFor<OrderSetupViewModel>());
        }

        /// <summary>
        /// Starts an order from the home menu's "Start new order" entry; Single fails if that entry
        /// is missing.
        /// </summary>
        private static async Task<OrderSetupViewModel> StartNewOrderAsync(AppSession app)
        {
            var home = app.WaitFor<HomeViewModel>();
            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            await app.RunAsync(nameof(HomeViewModel.MenuItemSelectedCommand), home.MenuItems.Single(i => i.Text == "Start new order"));
            return await LoadedAsync(app.WaitFor<OrderSetupViewModel>());
        }

        /// <summary>
        /// Starts a new delivery order to the address in New York and continues to the restaurant
        /// search.
        /// </summary>
        private static async Task<OrderSetupViewModel> ContinueToDeliverAsync(AppSession app, string street, string zip)
        {
            var setup = await StartNewOrderAsync(app);
            await app.RunAsync(nameof(OrderSetupViewModel.SetDeliveryModeCommand));
            Answer(dialog => dialog.SelectItem(dialog.Items.IndexOf("Delivery")));
            setup.StreetAddress = street;
            setup.City = "New York";
            setup.ZipCode = zip;
            // Returns setup without waiting for the search; each caller waits for what it expects
            // next.
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            return setup;
        }

        /// <summary>
        /// Continues from a new order with the default Pickup and ASAP, then waits for the first
        /// nearby search.
        /// </summary>
        private static async Task<FindLocationsViewModel> OpenFindLocationsAsync(AppSession app)
        {
            await StartNewOrderAsync(app);
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            return await NearbyListedAsync(app);
        }

        /// <summary>
        /// The restaurant search once its first search, from the device's location, has listed
        /// what is near; a user searches by address after that.
        /// </summary>
        private static async Task<FindLocationsViewModel> NearbyListedAsync(AppSession app)
        {
            var find = app.WaitFor<FindLocationsViewModel>();
            await AppSession.Until(() => find.Restaurants != null && !find.IsSearchingInBackground, "the nearby restaurants");
            return find;
        }

        /// <summary>
        /// The ASAP pickup path: start a new order, search near a ZIP that all three restaurants
        /// are within reach of, and pick the restaurant.
        /// </summary>
        private static async Task<VendorMenuViewModel> OpenMenuAsync(AppSession app, long vendorId)
        {
            // Searches near 11201 and selects the restaurant by id; Single fails if it is not
            // listed.
            var find = await OpenFindLocationsAsync(app);
            find.Address = "11201";
            await app.RunAsync(nameof(FindLocationsViewModel.SearchByAddressCommand));
            await app.RunAsync(nameof(FindLocationsViewModel.SelectRestaurantCommand), find.FilteredRestaurants.Single(r => r.Id == vendorId));
            return await LoadedAsync(app.WaitFor<VendorMenuViewModel>());
        }
    }
}
