/*
 * Each test runs one user journey against a fresh AppSession: the server and the app start, the
 * test waits for a screen's view model, fills its properties and runs its commands by name, as a
 * tap would. Dialogs are read and dismissed through Answer. The checks look at both sides: the
 * app's state through Mvx services (user service, key-value store, basket service) and the
 * server's records through app.Server. Data a journey needs beforehand, such as favourites and
 * placed orders, is made by the helpers at the end through the app's own client. Those helpers
 * read CurrentUser.AuthToken, so a test calls AppSession.SignInAsync before using them.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Feedback;
using AppCore.ViewModels.User;
using AppCoreUI.Droid.Views;
using MibeRex;
using MibeRex.Entities;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace QualeVel.Tests.Jobs
{
    public class AccountAndFeedbackTests
    {
        /// <summary>
        /// These are the seed user's credentials, the same ones AppSession.SignInAsync uses.
        /// </summary>
        private const string Email = "jordan@example.com";
        private const string Password = "Sample123!";

        [Fact]
        public async Task J16_SignInFromTheMainMenuAfterAskingForAPasswordReset()
        {
            // await using stops and disposes the server when the test ends. Mvx.Resolve is static
            // and shared, so two sessions must never overlap; the assembly-level setting that
            // turns off test parallelization ensures that.
            await using var app = await AppSession.StartAsync();
            // Home is held here so its menu can be checked after sign-in; the same instance stays
            // alive under the login screen.
            var home = app.WaitFor<HomeViewModel>();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Sign in");

            var login = app.WaitFor<LoginViewModel>();
            login.Email = Email;
            // Forgot-password uses only the email already typed; the password is still empty at
            // this point.
            await app.RunAsync(nameof(LoginViewModel.ForgotPasswordCommand));
            Answer("We sent you an email to reset your password.");
            // The server records each reset request by the address it was sent for, so exactly one
            // entry means the app sent one request, with the field's value.
            Assert.Equal(new[] { Email }, app.Server.PasswordResetRequests);

            login.Password = Password;
            await app.RunAsync(nameof(LoginViewModel.LoginCommand));
            // Assert.Same shows that the login screen closed back onto the existing main menu
            // rather than a new menu being shown.
            Assert.Same(menu, app.WaitFor<MainMenuViewModel>());

            var user = Mvx.Resolve<IUserService>().CurrentUser;
            Assert.Equal("Jordan", user.FirstName);
            Assert.Contains(user.AuthToken, app.Server.Users.Single(u => u.EmailAddress == Email).Tokens);
            // StoredUser reads the copy persisted in the key-value store; a matching token shows
            // the session was saved as well as held in memory.
            Assert.Equal(user.AuthToken, StoredUser()?.AuthToken);
            // Both menus are filtered again for the signed-in user.
            Assert.Contains("Jordan Sample", menu.MenuItems.Select(item => item.Text));
            Assert.DoesNotContain("Sign in", menu.MenuItems.Select(item => item.Text));
            // Compare the guest Home in J18 after logout, which offers only "Start new order".
            Assert.Equal(new[] { "Start new order", "Your recent orders", "Your favorites" }, home.MenuItems.Select(item => item.Text));
        }

        // J25: the sign-in link an outside provider sends back, here with no external token.
        [Fact]
        public async Task AnExternalSignInLinkSignsTheUserInOnTheSignInScreen()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Sign in");
            app.WaitFor<LoginViewModel>();
            // Adding the token on the server first makes it a live session of the seed user, so
            // the app can go on with it as the signed-in user's token.
            app.Server.Users.Single(u => u.EmailAddress == Email).Tokens.Add("external-sign-in");

            // The link goes to LinkActivity as Android would deliver it while the app is running.
            new LinkActivity().OnNewIntent(new Intent(Intent.ActionView, "qualevel://externalauth?authtoken=external-sign-in&externaltoken"));
            Assert.Same(menu, app.WaitFor<MainMenuViewModel>());
            Assert.Equal("external-sign-in", Mvx.Resolve<IUserService>().CurrentUser.AuthToken);
        }

        [Fact]
        public async Task J17_CreateAnAccountFromTheSignInScreen()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Sign in");
            app.WaitFor<LoginViewModel>();
            await app.RunAsync(nameof(LoginViewModel.CreateAccountCommand));

            var create = app.WaitFor<CreateAccountViewModel>();
            create.FirstName = "Riley";
            create.LastName = "Newman";
            create.Email = "riley@example.com";
            create.Password = "Fresh-Start1";
            create.ConfirmPassword = "Fresh-Start1";
            await app.RunAsync(nameof(CreateAccountViewModel.CreateAccountCommand));

            // The sign-in screen closes with the new account signed in.
            Assert.Same(menu, app.WaitFor<MainMenuViewModel>());
            var server = app.Server.Users.Single(u => u.EmailAddress == "riley@example.com");
            // The server record keeps the password as typed, so the tuple checks all three form
            // fields in one assertion.
            Assert.Equal(("Riley", "Newman", "Fresh-Start1"), (server.FirstName, server.LastName, server.Password));
            // The form's default opt-in is on, and it reaches the server unchanged; the country
            // test below shows the other case.
            Assert.True(server.ContactOptions.OptIn);
            // The token the app now holds is one of the server's sessions for the new account, so
            // creation also signed the user in.
            Assert.Contains(Mvx.Resolve<IUserService>().CurrentUser.AuthToken, server.Tokens);
            Assert.Contains("Riley Newman", menu.MenuItems.Select(item => item.Text));
        }

        [Fact]
        public async Task J18_ManageMyAccountThenLogOut()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Jordan Sample");
            app.WaitFor<UserMenuViewModel>();
            var user = app.Server.Users.Single(u => u.EmailAddress == Email);
            // The screen doesn't show this option. Setting it on the server alone lets the later
            // check tell whether the app sent it back unchanged or reset it.
            user.ContactOptions.Upsell = true;

            // Edits the name fields; the contact options are checked separately below.
            await app.RunAsync(nameof(UserMenuViewModel.UpdateUserInfoCommand));
            var info = app.WaitFor<UpdateUserInfoViewModel>();
            Assert.Equal(("Jordan", "Sample", Email), (info.FirstName, info.LastName, info.EmailAddress));
            info.LastName = "Sample-Lee";
            await app.RunAsync(nameof(UpdateUserInfoViewModel.UpdateInfoCommand));
            Answer("Your details have been updated.");
            app.WaitFor<UserMenuViewModel>();
            Assert.Equal("Sample-Lee", user.LastName);

            await app.RunAsync(nameof(UserMenuViewModel.UpdateContactOptionsCommand));
            var options = app.WaitFor<UpdateContactOptionsViewModel>();
            // The options arrive in the background; reading OptIn before IsLoading clears would
            // read the default instead of the server's value.
            await AppSession.Until(() => !options.IsLoading, "the contact options");
            Assert.True(options.OptIn);
            options.OptIn = false;
            await app.RunAsync(nameof(UpdateContactOptionsViewModel.UpdateOptionsCommand));
            Answer("Your preferences have been updated.");
            app.WaitFor<UserMenuViewModel>();
            // Only the opt-in changed; the options the screen doesn't show went back as they were.
            Assert.Equal((false, true, true, false), (user.ContactOptions.OptIn, user.ContactOptions.EmailReceipts, user.ContactOptions.Upsell, user.ContactOptions.FollowUps));

            await app.RunAsync(nameof(UserMenuViewModel.LogoutCommand));
            Assert.Same(menu, app.WaitFor<MainMenuViewModel>());
            Assert.Null(Mvx.Resolve<IUserService>().CurrentUser);
            // Logout also removes the user persisted in the key-value store, not only the
            // in-memory user.
            Assert.Null(StoredUser());
            // One token is left on the server, as the seed user has before any sign-in (see the
            // refusal test below), so logout ended the session that sign-in opened.
            Assert.Single(user.Tokens);
            Assert.Contains("Sign in", menu.MenuItems.Select(item => item.Text));
            // Home loses its signed-in entries again, down to the guest menu.
            Assert.Equal(new[] { "Start new order" }, home.MenuItems.Select(item => item.Text));
        }

        [Fact]
        public async Task J18_ChangeMyPasswordThenSignInAgain()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Jordan Sample");
            app.WaitFor<UserMenuViewModel>();
            await app.RunAsync(nameof(UserMenuViewModel.UpdatePasswordCommand));

            var update = app.WaitFor<UpdatePasswordViewModel>();
            update.CurrentPassword = Password;
            update.NewPassword = "Better-Pass2";
            update.ConfirmNewPassword = "Better-Pass2";
            await app.RunAsync(nameof(UpdatePasswordViewModel.UpdatePasswordCommand));
            Answer("Your password has been updated.");
            // The server record shows the new password, so the change was sent before the app
            // signed the user out.
            Assert.Equal("Better-Pass2", app.Server.Users.Single(u => u.EmailAddress == Email).Password);
            // A successful change signs the user out; the login screen that follows must be used
            // with the new password.
            Assert.Null(Mvx.Resolve<IUserService>().CurrentUser);

            var login = app.WaitFor<LoginViewModel>();
            login.Email = Email;
            login.Password = "Better-Pass2";
            // The email is filled in again because this is a new login screen.
            await app.RunAsync(nameof(LoginViewModel.LoginCommand));
            // Signed in again, the app starts over from Home.
            await AppSession.Until(() => app.Presenter.Stack.Count == 1 && app.Presenter.CurrentViewModel is HomeViewModel, "a fresh Home");
            Assert.NotNull(Mvx.Resolve<IUserService>().CurrentUser);
        }

        [Fact]
        public async Task J19_SendFeedbackFromTheMainMenu()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            var menu = ShowMainMenu(app);
            await SelectAsync(app, menu, "Feedback");

            var feedback = app.WaitFor<FeedbackTargetViewModel>();
            feedback.SelectedTarget = FeedbackTarget.App;
            feedback.SelectedCategory = FeedbackCategory.Suggestion;
            feedback.FullName = "Casey Guest";
            feedback.EmailAddress = "casey@example.com";
            feedback.FeedbackText = "A dark mode would be lovely.";
            // Target and category are enum values; the checks below show how they reach the
            // server.
            await app.RunAsync(nameof(FeedbackTargetViewModel.SubmitFeedbackCommand));
            Answer("Thank you for your feedback!");

            Assert.Same(menu, app.WaitFor<MainMenuViewModel>());
            var stored = Assert.Single(app.Server.Feedback);
            // The server keeps the record under lower-case field names, and the enum values arrive
            // as lower-case text.
            Assert.Equal("app", (string)stored["target"]);
            Assert.Equal("suggestion", (string)stored["category"]);
            Assert.Equal("Casey Guest", (string)stored["fullname"]);
            Assert.Equal("casey@example.com", (string)stored["email"]);
            Assert.Equal("A dark mode would be lovely.", (string)stored["feedback"]);
        }

        [Fact]
        public async Task J20_OrderAgainFromAFavourite()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            // The favourite is made through the client, not the screens, so only the favourites
            // and reorder flow is under test.
            await SaveFavouriteAsync("Morning coffee");

            await SelectAsync(app, home, "Your favorites");
            var favourites = app.WaitFor<FavoritesViewModel>();
            await AppSession.Until(() => !favourites.IsLoading, "the favourites");
            var fave = Assert.Single(favourites.Faves);
            // Vendor 1001, which FillBasketAsync uses, is shown to the user as Downtown.
            Assert.Equal(("Morning coffee", "Downtown"), (fave.Name, fave.VendorName));

            // The favourite item is the command's parameter, as a tap on that row would pass it.
            await app.RunAsync(nameof(FavoritesViewModel.OrderFavoriteCommand), fave);
            var basketScreen = app.WaitFor<BasketViewModel>();
            await AppSession.Until(() => !basketScreen.IsLoading, "the basket");
            var basket = Mvx.Resolve<IBasketService>().CurrentBasket;
            // Reordering builds a new basket at the favourite's vendor.
            Assert.Equal(1001, basket.VendorId);
            // Product 2102 with quantity 2 is what FillBasketAsync put in the favourite's basket;
            // it comes back by name.
            Assert.Equal(new[] { ("Grilled Cheese", 2) }, basket.Products.Select(p => (p.Name, p.Quantity)));
            // Assert.Same compares the server's own objects, so the new basket belongs to the
            // signed-in seed user and not to a guest.
            Assert.Same(app.Server.Users.Single(u => u.EmailAddress == Email), app.Server.Baskets[basket.Id].User);
        }

        [Fact]
        public async Task J21_SeeRecentOrdersAndOpenOne()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            // A pickup order is placed by default, which the details check below relies on.
            var placed = await PlaceOrderAsync();

            await SelectAsync(app, home, "Your recent orders");
            var recent = app.WaitFor<RecentOrdersViewModel>();
            await AppSession.Until(() => !recent.IsLoading, "the recent orders");
            var order = Assert.Single(recent.RecentOrders);
            // The one order listed is the one just placed, at its vendor's display name.
            Assert.Equal((placed.Id, "Downtown"), (order.Id, order.VendorName));

            await app.RunAsync(nameof(RecentOrdersViewModel.SelectOrderCommand), order);
            var details = app.WaitFor<OrderDetailsViewModel>();
            await AppSession.Until(() => !details.IsLoading, "the order details");
            Assert.Equal(placed.Id, details.Order.Id);
            Assert.Equal(1001, details.Restaurant.Id);
            // A pickup order just placed can still be edited or cancelled.
            Assert.True(details.CanEditCancelOrder);
        }

        [Fact]
        public async Task J15_TrackADeliveryFromHome()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            // "delivery" sets a delivery address on the basket before it is submitted.
            var placed = await PlaceOrderAsync("delivery");

            // Home looks for the most recent order, and then for its deliveries, each time it
            // comes back to the front.
            await ResumeHomeAsync(app);
            // Waiting until the key-value store holds the new order makes sure the second return
            // to Home has an order whose deliveries it can look up.
            await AppSession.Until(() => Mvx.Resolve<IKeyValueStore>().GetMostRecentOrder()?.Id == placed.Id, "the most recent order");
            await ResumeHomeAsync(app);
            // The tracking entry appears only once Home has found a delivery for that order.
            await AppSession.Until(() => home.MenuItems.Any(item => item.Text == "Track your order"), "the track order entry");
            await SelectAsync(app, home, "Track your order");

            var summary = app.WaitFor<DispatchSummaryViewModel>();
            await AppSession.Until(() => !summary.IsLoading, "the order to track");
            Assert.Equal(placed.Id, summary.Order.Id);
            // The first status comes as the screen opens; each refresh then moves it on.
            await AppSession.Until(() => summary.CurrentDeliveries.SingleOrDefault()?.Delivery != null, "the delivery");
            // CurrentState is compared as an ordered value, so a later stage has a greater value
            // than an earlier one.
            var first = summary.CurrentDeliveries.Single().CurrentState;
            // RefreshCommand is awaited, so the state read on the next line comes from the refresh
            // that just finished.
            await app.RunAsync(nameof(DispatchSummaryViewModel.RefreshCommand));
            var next = summary.CurrentDeliveries.Single().CurrentState;
            Assert.True(next > first, $"The delivery stayed at {first}.");
            // Leaving the screen ends its polling.
            await app.RunAsync(nameof(DispatchSummaryViewModel.CloseCommand));
        }

        [Fact]
        public async Task SignInRefusesAnIncompleteFormAndShowsTheServersRefusal()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            await SelectAsync(app, ShowMainMenu(app), "Sign in");
            var login = app.WaitFor<LoginViewModel>();

            // An address with no @ is refused by the app before anything is sent.
            login.Email = "jordan.example.com";
            login.Password = Password;
            await app.RunAsync(nameof(LoginViewModel.LoginCommand));
            Answer("Please enter a valid email address.");

            login.Email = Email;
            // A password of only whitespace counts as missing.
            login.Password = " ";
            await app.RunAsync(nameof(LoginViewModel.LoginCommand));
            Answer("Please enter your password.");

            login.Password = "Wrong123!";
            await app.RunAsync(nameof(LoginViewModel.LoginCommand));
            // This message comes from the server's refusal, so unlike the two above, a request was
            // made.
            Answer("The email address or password is incorrect.");
            // The refusal dialog can show before the screen's authenticating flag clears; waiting
            // avoids reading a half-finished state.
            await AppSession.Until(() => !login.IsAuthenticating, "the sign-in to end");
            Assert.Same(login, app.WaitFor<LoginViewModel>());
            Assert.Null(Mvx.Resolve<IUserService>().CurrentUser);
            // The seed user still has only the seed token, so none of the three attempts opened a
            // session.
            Assert.Equal(new[] { "jordan-sample-token" }, app.Server.Users.Single().Tokens);
        }

        [Fact]
        public async Task CreateAccountChecksThePasswordsAndSendsTheCountrysOptIn()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            await SelectAsync(app, ShowMainMenu(app), "Sign in");
            app.WaitFor<LoginViewModel>();
            await app.RunAsync(nameof(LoginViewModel.CreateAccountCommand));
            var create = app.WaitFor<CreateAccountViewModel>();
            create.FirstName = "Avery";
            create.LastName = "North";
            create.Email = "avery@example.com";
            create.Password = "Maple-Leaf1";
            // The two passwords differ only in the case of one letter, so the comparison is
            // case-sensitive.
            create.ConfirmPassword = "Maple-leaf1";
            await app.RunAsync(nameof(CreateAccountViewModel.CreateAccountCommand));
            Answer("The passwords do not match.");
            // The mismatch is caught in the app: the server still has only the seed user.
            Assert.Single(app.Server.Users);

            // The server's refusal is shown, and the form can be sent again.
            create.Email = "jordan@example.com";
            create.ConfirmPassword = "Maple-Leaf1";
            await app.RunAsync(nameof(CreateAccountViewModel.CreateAccountCommand));
            Answer("An account with this email address already exists.");
            // Waiting for IsCreatingAccount to clear means the form is ready to be sent again.
            await AppSession.Until(() => !create.IsCreatingAccount, "the refusal");
            // A fresh address is restored so the final attempt can succeed.
            create.Email = "avery@example.com";

            // Outside the US, the rewards opt-in starts switched off.
            Assert.True(create.OptInRewardsAndDeals);
            await app.RunAsync(nameof(CreateAccountViewModel.SelectCountryCommand));
            var countries = AlertDialog.WaitForOpen(AppSession.Timeout);
            // SelectItem takes an index into the dialog's list; CA's position in
            // SupportedCountries is used, since the dialog shows the countries in that order.
            countries.SelectItem(create.SupportedCountries.IndexOf("CA"));
            await AppSession.Until(() => create.CurrentCountry == "CA", "the country");
            Assert.False(create.OptInRewardsAndDeals);

            create.ConfirmPassword = "Maple-Leaf1";
            await app.RunAsync(nameof(CreateAccountViewModel.CreateAccountCommand));
            app.WaitFor<MainMenuViewModel>();
            // The opt-in, switched off by the country change, is what the server stores for the
            // new account.
            Assert.False(app.Server.Users.Single(u => u.EmailAddress == "avery@example.com").ContactOptions.OptIn);
        }

        [Fact]
        public async Task PasswordChangeIsRefusedWhenTheNewOnesDifferOrTheCurrentOneIsWrong()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            await SelectAsync(app, ShowMainMenu(app), "Jordan Sample");
            app.WaitFor<UserMenuViewModel>();
            await app.RunAsync(nameof(UserMenuViewModel.UpdatePasswordCommand));
            var update = app.WaitFor<UpdatePasswordViewModel>();

            update.CurrentPassword = Password;
            update.NewPassword = "Better-Pass2";
            // These differ, so the check in the app refuses them before anything is sent.
            update.ConfirmNewPassword = "Better-Pass3";
            await app.RunAsync(nameof(UpdatePasswordViewModel.UpdatePasswordCommand));
            Answer("The new passwords do not match.");

            // A wrong current password with matching new ones makes the server the one to refuse.
            update.CurrentPassword = "Guessed123";
            update.ConfirmNewPassword = "Better-Pass2";
            await app.RunAsync(nameof(UpdatePasswordViewModel.UpdatePasswordCommand));
            Answer("Your current password is incorrect.");
            // The screen stays open after both refusals, so the user can correct the form.
            Assert.Same(update, app.WaitFor<UpdatePasswordViewModel>());
            // The server still holds the original password after both attempts.
            Assert.Equal(Password, app.Server.Users.Single().Password);
            // Unlike a successful change, a refused one leaves the user signed in.
            Assert.NotNull(Mvx.Resolve<IUserService>().CurrentUser);
        }

        [Fact]
        public async Task AnExpiredSessionSignsTheUserOutAndStartsOverFromHome()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            await SelectAsync(app, ShowMainMenu(app), "Jordan Sample");
            app.WaitFor<UserMenuViewModel>();
            await app.RunAsync(nameof(UserMenuViewModel.UpdateUserInfoCommand));
            var info = app.WaitFor<UpdateUserInfoViewModel>();

            // The server has ended every session of the user in the meantime.
            app.Server.Users.Single().Tokens.Clear();
            info.FirstName = "Jordy";
            await app.RunAsync(nameof(UpdateUserInfoViewModel.UpdateInfoCommand));
            // The user sees a general message, not one about the expired session.
            Answer("Something went wrong. Please try again.");

            // The app signs out and rebuilds the stack as a single Home screen.
            await AppSession.Until(() => app.Presenter.Stack.Count == 1 && app.Presenter.CurrentViewModel is HomeViewModel, "a fresh Home");
            Assert.Null(Mvx.Resolve<IUserService>().CurrentUser);
            // The edit was not applied because the server refused the expired token.
            Assert.Equal("Jordan", app.Server.Users.Single().FirstName);
        }

        [Fact]
        public async Task FeedbackAboutAnOrderNamesTheOrderItsRestaurantAndTheSignedInUser()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            var placed = await PlaceOrderAsync();
            var details = await OpenRecentOrderAsync(app, home);
            await app.RunAsync(nameof(OrderDetailsViewModel.FeedbackCommand));

            var feedback = app.WaitFor<FeedbackTargetViewModel>();
            // Opened from an order by a signed-in user, the form isn't in guest mode, so the name
            // and email fields are not needed.
            Assert.False(feedback.IsGuest);
            await app.RunAsync(nameof(FeedbackTargetViewModel.SubmitFeedbackCommand));
            // Submitting with no text is refused by the app with its own message.
            Answer("Please enter your feedback.");

            feedback.SelectedTarget = FeedbackTarget.Food;
            feedback.SelectedCategory = FeedbackCategory.Compliment;
            feedback.FeedbackText = "Best grilled cheese in town.";
            await app.RunAsync(nameof(FeedbackTargetViewModel.SubmitFeedbackCommand));
            Answer("Thank you for your feedback!");
            // After thanks, the form closes back onto the same order details screen.
            Assert.Same(details, app.WaitFor<OrderDetailsViewModel>());

            var stored = Assert.Single(app.Server.Feedback);
            // The server record names the order and its vendor without the user typing them;
            // vendorid is read as a number.
            Assert.Equal(placed.Id, (string)stored["orderid"]);
            Assert.Equal(1001, (long)stored["vendorid"]);
            // The signed-in user is identified by token instead of by name.
            Assert.Equal(Mvx.Resolve<IUserService>().CurrentUser.AuthToken, (string)stored["authtoken"]);
            // Because the user is identified by token, no full name is sent.
            Assert.Null(stored["fullname"]);
        }

        [Fact]
        public async Task DeletingAFavouriteAsksFirstAndRemovesItOnlyWhenConfirmed()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            await SaveFavouriteAsync("Lunch");
            await SelectAsync(app, home, "Your favorites");
            var favourites = app.WaitFor<FavoritesViewModel>();
            await AppSession.Until(() => !favourites.IsLoading, "the favourites");
            var fave = favourites.Faves.Single();

            // Not awaited yet: the command waits on the confirmation dialog, so awaiting it here
            // would block before the dialog could be answered.
            var deleting = app.RunAsync(nameof(FavoritesViewModel.DeleteFavoriteCommand), fave);
            var ask = AlertDialog.WaitForOpen(AppSession.Timeout);
            Assert.Equal("Remove Lunch from your favorites?", ask.Message);
            // The neutral button backs out; the command then finishes without deleting.
            ask.Click(DialogButtonType.Neutral);
            await deleting;
            Assert.Single(favourites.Faves);
            // Checked on both sides: the list on screen and the server's favourites are unchanged.
            Assert.Single(app.Server.Users.Single().Faves);

            await app.RunAsync(nameof(FavoritesViewModel.DeleteFavoriteCommand), fave);
            // The negative button confirms the removal in this dialog.
            AlertDialog.WaitForOpen(AppSession.Timeout).Click(DialogButtonType.Negative);
            // The list is cleared in the background after the confirmation, so the count is waited
            // on.
            await AppSession.Until(() => favourites.Faves.Count == 0, "the favourite to go");
            Assert.False(favourites.HasFavorites);
            Assert.Empty(app.Server.Users.Single().Faves);
        }

        [Fact]
        public async Task ACourierDeliveryIsTrackedFromItsOrderUntilDelivered()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            // "dispatch" sets a courier address, which lets the order details offer tracking.
            var placed = await PlaceOrderAsync("dispatch");
            var details = await OpenRecentOrderAsync(app, home);
            Assert.True(details.CanTrackOrder);
            await app.RunAsync(nameof(OrderDetailsViewModel.TrackOrderCommand));

            var summary = app.WaitFor<DispatchSummaryViewModel>();
            await AppSession.Until(() => summary.CurrentDeliveries.SingleOrDefault()?.Delivery != null, "the delivery");
            var item = summary.CurrentDeliveries.Single();
            await app.RunAsync(nameof(DispatchSummaryViewModel.SelectDeliveryCommand), item);

            var status = app.WaitFor<DispatchStatusViewModel>();
            await AppSession.Until(() => !status.IsLoading, "the delivery");
            // The delivery shown is the one the server made for this order.
            Assert.Equal(app.Server.Orders[placed.Id].Deliveries.Single().Id, status.Delivery.Id);
            // Each pass needs the status to move within the timeout, otherwise Until fails the
            // test, so the loop can't spin forever on a stuck delivery.
            while (status.Delivery.Status != DeliveryState.Delivered)
            {
                var before = status.Delivery.Status;
                await app.RunAsync(nameof(DispatchStatusViewModel.UpdateStatusCommand));
                await AppSession.Until(() => status.Delivery.Status != before, "the delivery to move on");
            }
            // Once delivered, polling ends and the call to action is a call to the store.
            Assert.False(status.BackgroundUpdatesEnabled);
            // Assert.Same checks that the call-to-action is the store-call command itself, not a
            // copy.
            Assert.Same(status.CallLocationCommand, status.CallToActionCommand);
            // Both screens are closed, the status screen first, because each one polls while open.
            await app.RunAsync(nameof(DispatchStatusViewModel.CloseCommand));
            await app.RunAsync(nameof(DispatchSummaryViewModel.CloseCommand));
        }

        [Fact]
        public async Task HomesPendingOrdersEntryListsOnlyTheHeldOrders()
        {
            await using var app = await AppSession.StartAsync();
            var home = app.WaitFor<HomeViewModel>();
            await AppSession.SignInAsync();
            // Two held orders are placed; their ids are what the pending list must show.
            var held = new[] { (await PlaceOrderAsync("held")).Id, (await PlaceOrderAsync("held")).Id };
            // A pickup order is added so the list can be seen to leave out orders that aren't
            // held.
            await PlaceOrderAsync();

            await ResumeHomeAsync(app);
            await AppSession.Until(() => home.MenuItems.Any(item => item.Text == "Pending orders"), "the pending orders entry");
            await SelectAsync(app, home, "Pending orders");

            var recent = app.WaitFor<RecentOrdersViewModel>();
            await AppSession.Until(() => !recent.IsLoading, "the pending orders");
            // Both sides are sorted, so the check doesn't depend on the order the screen lists
            // them in.
            Assert.Equal(held.OrderBy(id => id), recent.RecentOrders.Select(order => order.Id).OrderBy(id => id));
        }

        /// <summary>
        /// Opens the drawer the way a swipe would, then waits for its menu view model, so the
        /// returned menu is the one on screen.
        /// </summary>
        private static MainMenuViewModel ShowMainMenu(AppSession app)
        {
            Mvx.Resolve<MainMenuDrawer>().Open();
            return app.WaitFor<MainMenuViewModel>();
        }

        /// <summary>
        /// Single means the item's text must appear exactly once in the menu; a missing or doubled
        /// entry fails here.
        /// </summary>
        private static Task SelectAsync(AppSession app, MenuViewModelBase menu, string text)
        {
            return app.RunAsync(nameof(MenuViewModelBase.MenuItemSelectedCommand), menu.MenuItems.Single(item => item.Text == text));
        }

        /// <summary>
        /// Waits for the dialog on top, checks its text exactly, and dismisses it with the positive
        /// button, so the flow behind it can go on.
        /// </summary>
        private static void Answer(string message)
        {
            var dialog = AppSession.Dialog();
            Assert.Equal(message, dialog.Message);
            dialog.Click(DialogButtonType.Positive);
        }

        /// <summary>
        /// Used after one order is placed; with several, First takes whichever the screen lists
        /// first.
        /// </summary>
        private static async Task<OrderDetailsViewModel> OpenRecentOrderAsync(AppSession app, HomeViewModel home)
        {
            await SelectAsync(app, home, "Your recent orders");
            var recent = app.WaitFor<RecentOrdersViewModel>();
            await AppSession.Until(() => !recent.IsLoading, "the recent orders");
            await app.RunAsync(nameof(RecentOrdersViewModel.SelectOrderCommand), recent.RecentOrders.First());
            var details = app.WaitFor<OrderDetailsViewModel>();
            await AppSession.Until(() => !details.IsLoading, "the order details");
            return details;
        }

        /// <summary>
        /// Reads the user persisted under the CurrentUser key, not the user service's in-memory
        /// copy; null once the user is removed.
        /// </summary>
        private static AppCore.Data.Entities.User StoredUser() =>
            Mvx.Resolve<IKeyValueStore>().Get<AppCore.Data.Entities.User>(AppCore.Data.Entities.KeyValuePair.StoreKey.CurrentUser);

        /// <summary>
        /// Opening and closing the main menu brings Home back to the front, which is what triggers
        /// its order lookups.
        /// </summary>
        private static async Task ResumeHomeAsync(AppSession app)
        {
            ShowMainMenu(app);
            await app.RunAsync(nameof(MainMenuViewModel.CloseCommand));
            app.WaitFor<HomeViewModel>();
        }

        /// <summary>
        /// The basket returned by CreateBasketAsync is still empty; the basket inside the
        /// add-products result is the one holding product 2102 twice.
        /// </summary>
        private static async Task<Basket> FillBasketAsync(string token)
        {
            var client = Mvx.Resolve<IMellaniaClient>();
            var basket = await client.CreateBasketAsync(1001, token);
            return (await client.AddProductBatchAsync(basket.Id, 2102, 2)).Basket;
        }

        /// <summary>
        /// Saves a favourite for the signed-in user the way the app's own client does.
        /// </summary>
        private static async Task SaveFavouriteAsync(string name)
        {
            var token = Mvx.Resolve<IUserService>().CurrentUser.AuthToken;
            var basket = await FillBasketAsync(token);
            await Mvx.Resolve<IMellaniaClient>().CreateFaveFromBasketAsync(token, basket.Id, name);
        }

        /// <summary>
        /// Places an order at Downtown for the signed-in user through the app's own client, paid
        /// with the saved card: picked up, delivered, brought by a courier, or held until the user
        /// says they are on the way.
        /// </summary>
        private static async Task<OrderStatus> PlaceOrderAsync(string handoff = "pickup")
        {
            var client = Mvx.Resolve<IMellaniaClient>();
            var token = Mvx.Resolve<IUserService>().CurrentUser.AuthToken;
            var basket = await FillBasketAsync(token);
            var address = new DeliveryAddress { StreetAddress = "20 Exchange Place", City = "New York", ZipCode = "10005", PhoneNumber = "2125550199" };
            if (handoff == "delivery")
                basket = await client.SetDeliveryAddressAsync(basket.Id, address);
            else if (handoff == "dispatch")
                basket = await client.SetDispatchAddressAsync(basket.Id, address);
            else if (handoff == "held")
                basket = await client.SetWantedManualFireAsync(basket.Id);
            // The amount and tip come from the basket returned by the last call, so they are the
            // server's figures after the handoff was set; billing account 1 stands for the saved
            // card.
            return await client.BuildOrderSubmission(basket.Id).ForUser(token).PayWithBillingAccount(1, basket.Total, basket.Tip).SubmitAsync();
        }
    }
}
