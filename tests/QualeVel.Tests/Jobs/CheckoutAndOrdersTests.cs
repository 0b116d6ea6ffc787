/*
 * End-to-end checkout and order tests that drive the app's view models by running their commands
 * by name on an AppSession, then assert on the screens, on the in-memory server's baskets, orders,
 * users and gift cards, on dialogs and on the key-value store. Each test starts its own session
 * and disposes it when the test ends. The private helpers chain into one path: BasketWithAsync
 * picks the closest restaurant and hands off to AddToBasketAsync, CheckoutAsync walks the upsell
 * and guest screens, and PayInStoreAndPlaceAsync pays in store and places the order. After each
 * navigating command, Loaded waits for the new screen and for its loading to finish, and any
 * dialog a command raises is read and clicked before the next step.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MibeRex.Entities;
using MvvmCross.Platform;
using Xunit;

namespace QualeVel.Tests.Jobs
{
    /// <summary>
    /// Each test walks one user journey from basket to payment or from a placed order onward. It
    /// uses only the two menu categories declared below and fixed customer details, so assertions
    /// can compare against exact names and messages.
    /// </summary>
    public class CheckoutAndOrdersTests
    {
        // Downtown's menu categories (seed.json).
        private const long CoffeeAndTea = 11;
        private const long Sandwiches = 12;

        [Fact]
        public async Task AGuestChecksOutThroughTheUpsellAndTheirDetailsToThePaymentOptions()
        {
            // The session is disposed asynchronously when the test method returns, so each test
            // gets a fresh app and server.
            await using var app = await AppSession.StartAsync();
            await BasketWithAsync(app, CoffeeAndTea, "Iced Tea");

            // Checkout goes through the upsell screen first, even for a one-item basket.
            await app.RunAsync(nameof(BasketViewModel.CheckoutCommand));
            var upsell = await Loaded<UpsellViewModel>(app);
            var cookie = upsell.UpsellGroups.SelectMany(group => group.Items).First(item => item.Name == "Chocolate Chip Cookie");
            // 13 is one over the per-item limit of 12 named in the dialog, so the continue command
            // is refused with a message instead of navigating.
            cookie.Quantity = 13;
            await app.RunAsync(nameof(UpsellViewModel.ContinueCheckoutCommand));
            Assert.Equal("You can add at most 12 of Chocolate Chip Cookie.", AppSession.Dialog().Message);
            // The dialog has to be dismissed before the next command runs; the quantity is then
            // lowered to 1, which is within the limit, and continue is retried.
            AppSession.Dialog().Click(DialogButtonType.Positive);
            cookie.Quantity = 1;
            await app.RunAsync(nameof(UpsellViewModel.ContinueCheckoutCommand));

            // With nobody signed in, checkout asks for guest details before payment.
            var guest = await Loaded<GuestUserInfoViewModel>(app);
            guest.FirstName = "Riley";
            guest.LastName = "Guest";
            guest.EmailAddress = "riley@example.com";
            guest.ContactNumber = "(212) 555-0142";
            await app.RunAsync(nameof(GuestUserInfoViewModel.ContinueCommand));

            var payment = await Loaded<PaymentOptionsViewModel>(app);
            // The basket is looked up on the server by the id the payment screen holds, so these
            // checks read what the server received, not the app's copy.
            var basket = app.Server.Baskets[payment.CurrentBasket.Id];
            // The upsell cookie is added after the original item, in that order.
            Assert.Equal(new[] { "Iced Tea", "Chocolate Chip Cookie" }, basket.Products.Select(line => line.Name));
            // Nothing has been paid yet, so the remaining balance equals the whole server total.
            Assert.Equal(basket.Total, payment.RemainingBalance);
            // The guest's details are kept in the key-value store once accepted.
            Assert.Equal("riley@example.com", Mvx.Resolve<IKeyValueStore>().Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails).EmailAddress);
        }

        [Fact]
        public async Task ASignedInCurbsideCheckoutAsksForTheCarAndThePlacedOrderShowsIt()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            await BasketWithAsync(app, CoffeeAndTea, "Iced Tea");
            await app.RunAsync(nameof(BasketViewModel.SetCurbsideCommand));
            // Setting curbside reaches the server asynchronously, so the test polls until the
            // single server basket reports the curbside mode.
            await AppSession.Until(() => app.Server.Baskets.Values.Single().DeliveryMode == "curbside", "the curbside handoff");

            await app.RunAsync(nameof(BasketViewModel.CheckoutCommand));
            await Loaded<UpsellViewModel>(app);
            await app.RunAsync(nameof(UpsellViewModel.ContinueCheckoutCommand));
            // Curbside adds a screen of basket custom fields between the upsell and payment; a
            // signed-in user skips the guest details.
            var fields = await Loaded<BasketCustomFieldsViewModel>(app);
            // The fields arrive in this order, which is why they are filled by index below.
            Assert.Equal(new[] { "Make", "Model", "Color", "License Plate" }, fields.CustomFields.Select(field => field.Label));
            fields.CustomFields[0].Value = "Honda";
            fields.CustomFields[1].Value = "Civic";
            fields.CustomFields[2].Value = "Blue";
            fields.CustomFields[3].Value = "ABC 123";
            await app.RunAsync(nameof(BasketCustomFieldsViewModel.ContinueCommand));

            var payment = await Loaded<PaymentOptionsViewModel>(app);
            // The car details are on the server basket by the time the payment screen has loaded.
            Assert.Equal(new[] { "Honda", "Civic", "Blue", "ABC 123" }, app.Server.Baskets.Values.Single().CustomFields.Select(field => field.Value));

            // The placed order shows the car the staff will look for.
            var placed = await PayInStoreAndPlaceAsync(app, payment);
            // The four vehicle properties of the placed-order screen carry the same values in the
            // same order as the custom fields.
            Assert.Equal(new[] { "Honda", "Civic", "Blue", "ABC 123" }, new[] { placed.VehicleMake, placed.VehicleModel, placed.VehicleColor, placed.VehicleLicensePlate });
        }

        [Fact]
        public async Task ASignedInUserDropsTheirSavedCardPaysWithANewOneAndPicksATip()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var payment = await CheckoutAsync(app, await BasketWithAsync(app, CoffeeAndTea, "Iced Tea"));
            // The server-side record of the signed-in account, used to confirm the card removal
            // reached the server.
            var jordan = app.Server.Users.Single(user => user.EmailAddress == "jordan@example.com");

            // The saved card is removed from the account first.
            await app.RunAsync(nameof(PaymentOptionsViewModel.DeleteBillingAccountCommand), payment.PaymentOptions.OfType<PayWithBillingAccountOption>().Single());
            // The option list updates after the delete finishes, so the test waits until no
            // saved-card option remains.
            await AppSession.Until(() => !payment.PaymentOptions.OfType<PayWithBillingAccountOption>().Any(), "the saved card to go");
            Assert.Empty(jordan.BillingAccounts);

            // Choosing the new-card option opens the card entry screen.
            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayWithNewCreditCardOption>().Single());
            var card = await Loaded<PayWithNewCreditCardViewModel>(app);
            card.CardNumber = "4111111111111111";
            card.ExpiryMonth = "12";
            card.ExpiryYear = 2030;
            card.CVV = "123";
            card.ZipCode = "10005";
            await app.RunAsync(nameof(PayWithNewCreditCardViewModel.AddPaymentCommand));

            // After a card payment is added, the restaurant asks for a phone number before the
            // place-order screen.
            var phone = await Loaded<CollectPhoneNumberViewModel>(app);
            // This short value fails validation, the dialog explains why, and the screen stays for
            // a corrected number.
            phone.PhoneNumber = "555-01";
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            Assert.Equal("Please enter a valid phone number.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            phone.PhoneNumber = "(212) 555-0199";
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));

            // The restaurant suggests 15%: it is set at once, a tap clears it, another opens the picker.
            var placeOrder = await Loaded<PlaceOrderViewModel>(app);
            // 0.45 is 15% of 3.00, the restaurant's suggested tip applied on arrival; the 20%
            // choice below gives 0.60 on the same base.
            Assert.Equal(0.45m, placeOrder.Tip);
            // The first tap on the tip command clears the suggested tip; only a second tap opens
            // the tip picker.
            await app.RunAsync(nameof(PlaceOrderViewModel.SetTipCommand));
            await AppSession.Until(() => placeOrder.Tip == 0, "the tip to be cleared");
            await app.RunAsync(nameof(PlaceOrderViewModel.SetTipCommand));
            var tip = await Loaded<CheckoutTipViewModel>(app);
            await app.RunAsync(nameof(CheckoutTipViewModel.SelectTipCommand), tip.TipChoices.Single(choice => choice.Percentage == 20));
            // Picking a tip returns to the place-order screen; the same view model instance is
            // checked afterwards.
            app.WaitFor<PlaceOrderViewModel>();
            Assert.Equal(0.60m, placeOrder.Tip);

            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));
            var placed = await Loaded<OrderPlacedViewModel>(app);
            var order = app.Server.Orders[placed.Order.Id];
            Assert.Equal(0.60m, order.Tip);
            // The formatted number entered as (212) 555-0199 reaches the order as bare digits.
            Assert.Equal("2125550199", order.ContactNumber);
            Assert.Equal("creditcard", order.Payments.Single()["billingmethod"].ToString());
            Assert.Equal("2125550199", placed.ContactNumber);
            // Once the order is placed, the screen no longer has a current basket.
            Assert.Null(placed.CurrentBasket);
            // The placed order is remembered in the key-value store as the most recent one.
            Assert.Equal(placed.Order.Id, Mvx.Resolve<IKeyValueStore>().GetMostRecentOrder().Id);
        }

        [Fact]
        public async Task AGuestPaysWithAGiftCardThatNeedsAPin()
        {
            await using var app = await AppSession.StartAsync();
            // No sign-in, so CheckoutAsync fills in the guest details on the way to payment.
            var payment = await CheckoutAsync(app, await BasketWithAsync(app, CoffeeAndTea, "Iced Tea"));

            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayWithNewGiftCardOption>().Single());
            var giftCard = await Loaded<PayWithNewGiftCardViewModel>(app);
            giftCard.CardNumber = "6006491000000017";
            // The first add without a PIN makes the screen ask for one; the second add sends the
            // PIN.
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            await AppSession.Until(() => giftCard.PinIsMandatory, "the PIN to be asked for");
            giftCard.Pin = "1234";
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));

            // The restaurant needs a phone number; the guest's own is offered.
            var phone = await Loaded<CollectPhoneNumberViewModel>(app);
            // The phone screen is prefilled with the guest's contact number as digits only, so
            // continue works without typing.
            Assert.Equal("2125550142", phone.PhoneNumber);
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            await Loaded<PlaceOrderViewModel>(app);
            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));

            var placed = await Loaded<OrderPlacedViewModel>(app);
            var order = app.Server.Orders[placed.Order.Id];
            Assert.Equal("storedvalue", order.Payments.Single()["billingmethod"].ToString());
            // Placed-order details for a guest come from the guest details entered at checkout.
            Assert.Equal(("Riley Guest", "riley@example.com"), (placed.UserFullName, placed.EmailAddress));
            // This card holds 50.00 on the server, so its balance after the order is 50.00 minus
            // the order total, the card having paid in full.
            Assert.Equal(50.00m - order.Total, app.Server.GiftCards.Single(card => card.Number == "6006491000000017").Balance);
        }

        [Fact]
        public async Task ASplitPaymentPutsPartOnAGiftCardAndTheRestInStore()
        {
            await using var app = await AppSession.StartAsync();
            // A sandwich is used here so the basket total is large enough to split with a 5.00
            // gift card part.
            var payment = await CheckoutAsync(app, await BasketWithAsync(app, Sandwiches, "Grilled Cheese"));
            // The full amount due, captured before any payment, so the later remainder can be
            // checked as total minus 5.00.
            var total = payment.RemainingBalance;

            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayWithNewGiftCardOption>().Single());
            var giftCard = await Loaded<PayWithNewGiftCardViewModel>(app);
            giftCard.CardNumber = "6006491000000025";
            // Setting an amount makes the gift card pay only part of the balance instead of all of
            // it.
            giftCard.Amount = 5.00m;
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            // After a partial payment the app returns to the payment options screen rather than
            // moving on.
            app.WaitFor<PaymentOptionsViewModel>();
            await AppSession.Until(() => payment.RemainingBalance == total - 5.00m, "the gift card's part");

            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayInStoreOption>().Single());
            var inStore = await Loaded<PayWithPayInStoreViewModel>(app);
            // The in-store payment is prefilled with exactly what the gift card left unpaid.
            Assert.Equal(total - 5.00m, inStore.Amount);
            await app.RunAsync(nameof(PayWithPayInStoreViewModel.AddPaymentCommand));
            await Loaded<CollectPhoneNumberViewModel>(app);
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            var placeOrder = await Loaded<PlaceOrderViewModel>(app);
            // Both payments are listed on the place-order screen.
            Assert.Equal(2, placeOrder.PaymentOptions.Count());
            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));

            var placed = await Loaded<OrderPlacedViewModel>(app);
            var payments = app.Server.Orders[placed.Order.Id].Payments;
            // Sorting the method names descending puts "storedvalue" before "cash", so the check
            // does not depend on the order the server stored the payments in.
            Assert.Equal(new[] { "storedvalue", "cash" }, payments.Select(p => p["billingmethod"].ToString()).OrderByDescending(m => m));
            // The payment entries are keyed values, so the amount is cast to decimal; the card
            // starts at 10.00 and loses exactly the gift card part.
            Assert.Equal(10.00m - (decimal)payments.Single(p => p["billingmethod"].ToString() == "storedvalue")["amount"],
                app.Server.GiftCards.Single(card => card.Number == "6006491000000025").Balance);
        }

        [Fact]
        public async Task ASignedInUserSavesAPlacedOrderAsAFavouriteCancelsItAndOrdersItAgain()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var placed = await PlaceOrderAsync(app);

            // Saving a favorite first asks for a name in a text dialog, then confirms with a
            // second dialog.
            await app.RunAsync(nameof(OrderPlacedViewModel.SaveAsFavoriteCommand));
            var name = AppSession.Dialog();
            name.SetText("Afternoon tea");
            name.Click(DialogButtonType.Positive);
            Assert.Equal("Your favorite has been saved.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Equal("Afternoon tea", app.Server.Users.Single(user => user.EmailAddress == "jordan@example.com").Faves.Single().Name);

            await app.RunAsync(nameof(OrderPlacedViewModel.TryCancelOrderCommand));
            // In the cancel dialog the negative button goes ahead with the cancel, after which the
            // order details screen opens.
            AppSession.Dialog().Click(DialogButtonType.Negative);
            var details = await Loaded<OrderDetailsViewModel>(app);
            // The app's order state is an enum, while the server records the status as text.
            Assert.Equal(OrderState.Canceled, details.Order.Status);
            Assert.Equal("Canceled", app.Server.Orders[placed.Order.Id].Status);

            // Reordering a canceled order builds a new basket with the same products.
            await app.RunAsync(nameof(OrderDetailsViewModel.ReOrderCommand));
            var basket = await Loaded<BasketViewModel>(app);
            Assert.Equal(new[] { "Iced Tea" }, app.Server.Baskets[basket.CurrentBasket.Id].Products.Select(line => line.Name));
        }

        [Fact]
        public async Task ASignedInUserEditsAPlacedOrder()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var placed = await PlaceOrderAsync(app);

            await app.RunAsync(nameof(OrderPlacedViewModel.EditOrderCommand));
            var basket = await Loaded<BasketViewModel>(app);
            // Editing leaves the basket as the only screen on the presenter's stack.
            Assert.Single(app.Presenter.Stack);
            var serverBasket = app.Server.Baskets[basket.CurrentBasket.Id];
            // The new server basket records which placed order it edits and starts with that
            // order's products.
            Assert.Equal(placed.Order.Id, serverBasket.EditsOrderId);
            Assert.Equal(new[] { "Iced Tea" }, serverBasket.Products.Select(line => line.Name));
        }

        [Fact]
        public async Task AGuestCreatesAnAccountFromTheirPlacedOrder()
        {
            await using var app = await AppSession.StartAsync();
            var placed = await PlaceOrderAsync(app);
            // Only a guest order offers account creation; it turns false once a user is signed in.
            Assert.True(placed.CanCreateAccount);

            await app.RunAsync(nameof(OrderPlacedViewModel.CreateAccountCommand));
            // Account creation asks for a password in a text dialog; the email comes from the
            // guest details.
            var password = AppSession.Dialog();
            password.SetText("Riley2024!");
            password.Click(DialogButtonType.Positive);

            // Sign-in after account creation finishes asynchronously, so the test polls for the
            // current user.
            await AppSession.Until(() => placed.CurrentUser != null, "the guest to be signed in");
            Assert.Equal("riley@example.com", placed.CurrentUser.EmailAddress);
            // The server reattaches the guest's order to the new account.
            Assert.Equal("riley@example.com", app.Server.Orders[placed.Order.Id].User.EmailAddress);
            Assert.False(placed.CanCreateAccount);
        }

        [Fact]
        public async Task AHeldOrderIsFiredForPickupWhenTheGuestArrives()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await BasketWithAsync(app, CoffeeAndTea, "Iced Tea");
            // Asking for a held, manually fired order changes the basket's time mode
            // asynchronously.
            await app.RunAsync(nameof(BasketViewModel.SetWantedManualFireCommand));
            await AppSession.Until(() => basket.CurrentBasket.TimeMode == TimeMode.ManualFire, "the held order time");
            var placed = await PlaceOrderAsync(app, basket);
            // A held order is placed but waits as pending manual fire until the guest sends it.
            Assert.Equal(OrderState.PendingManualFire, placed.Order.Status);

            await app.RunAsync(nameof(OrderPlacedViewModel.ManualFireOrderCommand));
            var choices = await Loaded<ManualFireHandoffChoicesViewModel>(app);
            Assert.Equal("Choose how to get your order", choices.HeaderText);
            // Choosing pickup fires the order at once and confirms it in a dialog; no custom
            // fields are needed for pickup.
            await app.RunAsync(nameof(ManualFireHandoffChoicesViewModel.SelectHandoffModeCommand), choices.HandoffModes.Single(mode => mode.Mode == DeliveryMode.Pickup));
            Assert.Equal("Your order has been sent to the kitchen.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);

            var details = await Loaded<OrderDetailsViewModel>(app);
            // Firing moves the order to in progress, both in the app and as text on the server.
            Assert.Equal(OrderState.InProgress, details.Order.Status);
            Assert.Equal("In Progress", app.Server.Orders[placed.Order.Id].Status);
        }

        [Fact]
        public async Task CheckoutRefusesMissingOrInvalidDetailsAndStaysOnTheScreen()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await BasketWithAsync(app, CoffeeAndTea, "Iced Tea");
            // The only product is removed so the basket is empty before checkout.
            await app.RunAsync(nameof(BasketViewModel.RemoveProductCommand), basket.CurrentBasket.Products.Single());
            await AppSession.Until(() => !basket.HasProducts, "the basket to be emptied");
            await app.RunAsync(nameof(BasketViewModel.CheckoutCommand));
            Assert.Equal("Your order has no items yet.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            // The empty-basket refusal keeps the basket screen current; no navigation happens.
            Assert.Same(basket, app.Presenter.CurrentViewModel);

            // AddToBasketAsync is used rather than BasketWithAsync because the restaurant is
            // already chosen; this starts from the menu.
            await app.RunAsync(nameof(BasketViewModel.ViewMenuCommand));
            await AddToBasketAsync(app, CoffeeAndTea, "Iced Tea");
            await app.RunAsync(nameof(BasketViewModel.SetCurbsideCommand));
            await AppSession.Until(() => app.Server.Baskets.Values.Single().DeliveryMode == "curbside", "the curbside handoff");
            await app.RunAsync(nameof(BasketViewModel.CheckoutCommand));
            await Loaded<UpsellViewModel>(app);
            await app.RunAsync(nameof(UpsellViewModel.ContinueCheckoutCommand));
            var fields = await Loaded<BasketCustomFieldsViewModel>(app);
            // Make is left empty while Model and Color are filled, so continue is refused for Make
            // first.
            fields.CustomFields[1].Value = "Civic";
            fields.CustomFields[2].Value = "Blue";
            await app.RunAsync(nameof(BasketCustomFieldsViewModel.ContinueCommand));
            Assert.Equal("Please enter a value for Make.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            fields.CustomFields[0].Value = "Honda";
            // With Make set, an invalid plate is reported next; a plate is checked when given.
            fields.CustomFields[3].Value = "NOT A PLATE!";
            await app.RunAsync(nameof(BasketCustomFieldsViewModel.ContinueCommand));
            Assert.Equal("Please enter a valid value for License Plate.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Same(fields, app.Presenter.CurrentViewModel);
            // Refused values never reach the server: every custom field on the server basket is
            // still null.
            Assert.All(app.Server.Baskets.Values.Single().CustomFields, field => Assert.Null(field.Value));

            // An empty plate is accepted, so License Plate is optional while Make is required.
            fields.CustomFields[3].Value = "";
            await app.RunAsync(nameof(BasketCustomFieldsViewModel.ContinueCommand));
            var guest = await Loaded<GuestUserInfoViewModel>(app);
            guest.FirstName = "Riley";
            guest.LastName = "Guest";
            // The email lacks an at sign, so the guest screen refuses it and stays current.
            guest.EmailAddress = "riley-at-example.com";
            guest.ContactNumber = "2125550142";
            await app.RunAsync(nameof(GuestUserInfoViewModel.ContinueCommand));
            Assert.Equal("Please enter a valid email address.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Same(guest, app.Presenter.CurrentViewModel);
            // Refused guest details are not written to the key-value store.
            Assert.Null(Mvx.Resolve<IKeyValueStore>().Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails));
        }

        [Fact]
        public async Task PaymentRefusesAnUnpaidBalanceAndGiftCardsThatCannotPay()
        {
            await using var app = await AppSession.StartAsync();
            var payment = await CheckoutAsync(app, await BasketWithAsync(app, CoffeeAndTea, "Iced Tea"));
            // Continuing with nothing paid is refused; the message shows the remaining balance in
            // currency format for the current culture.
            await app.RunAsync(nameof(PaymentOptionsViewModel.ContinueCommand));
            Assert.Equal($"{payment.RemainingBalance:C} remains to be paid. Please choose another payment method.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Same(payment, app.Presenter.CurrentViewModel);

            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayWithNewGiftCardOption>().Single());
            var giftCard = await Loaded<PayWithNewGiftCardViewModel>(app);
            giftCard.CardNumber = "6006491000000033";
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            // As in the gift card test, the first add without a PIN makes the screen ask for one.
            await AppSession.Until(() => giftCard.PinIsMandatory, "the PIN to be asked for");
            giftCard.Pin = "4321";
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            // This card passes the PIN check but holds no balance, so it is not added as a
            // payment.
            Assert.Equal("This gift card has no balance and was not added.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);

            // The PIN prompt is already showing from the previous card, so the wait is for the add
            // to finish rather than for the prompt to appear, which would pass at once.
            giftCard.CardNumber = "6006491000000017";
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            await AppSession.Until(() => !giftCard.IsAddingGiftCard, "the PIN check");
            giftCard.Pin = "9999";
            await app.RunAsync(nameof(PayWithNewGiftCardViewModel.AddPaymentCommand));
            // A wrong PIN for the card that worked earlier is refused with a verification message.
            Assert.Equal("We could not verify the card number and/or PIN you entered.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Same(giftCard, app.Presenter.CurrentViewModel);
            // Neither refused card shows up as a gift card option on the payment screen.
            Assert.DoesNotContain(payment.PaymentOptions, option => option is PayWithNewGiftCardAccountOption);
        }

        [Fact]
        public async Task ADeclinedCardIsShownAndTheUserCorrectsItAndPlacesTheOrder()
        {
            await using var app = await AppSession.StartAsync();
            var payment = await CheckoutAsync(app, await BasketWithAsync(app, CoffeeAndTea, "Iced Tea"));
            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayWithNewCreditCardOption>().Single());
            var card = await Loaded<PayWithNewCreditCardViewModel>(app);
            card.CardNumber = "4111111111111111";
            card.ExpiryMonth = "12";
            card.ExpiryYear = 2030;
            // The bad security code is accepted when the card is added; it is only refused when
            // the order is placed.
            card.CVV = "12x";
            card.ZipCode = "10005";
            await app.RunAsync(nameof(PayWithNewCreditCardViewModel.AddPaymentCommand));
            await Loaded<CollectPhoneNumberViewModel>(app);
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            await Loaded<PlaceOrderViewModel>(app);

            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));
            Assert.Equal("The card's security code isn't valid.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);

            // The decline brings back a new payment options screen, not the first instance.
            var again = await Loaded<PaymentOptionsViewModel>(app);
            Assert.NotSame(payment, again);
            Assert.Empty(app.Server.Orders);
            // No order exists on the server and the basket is still open, so it can be paid again.
            Assert.False(app.Server.Baskets[again.CurrentBasket.Id].Submitted);

            // The card entered is kept; the user corrects it and places the order.
            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), again.PaymentOptions.OfType<PayWithNewCreditCardAccountOption>().Single());
            card = await Loaded<PayWithNewCreditCardViewModel>(app);
            Assert.Equal(("4111111111111111", "12", 2030), (card.CardNumber, card.ExpiryMonth, card.ExpiryYear));
            card.CVV = "123";
            await app.RunAsync(nameof(PayWithNewCreditCardViewModel.AddPaymentCommand));
            await Loaded<CollectPhoneNumberViewModel>(app);
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            await Loaded<PlaceOrderViewModel>(app);
            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));
            var placed = await Loaded<OrderPlacedViewModel>(app);
            // The corrected security code is what the server records on the order's payment.
            Assert.Equal("123", app.Server.Orders[placed.Order.Id].Payments.Single()["cvv"].ToString());
        }

        [Fact]
        public async Task APlacedOrderStaysWhenTheCancelIsDeclinedAndAFavouriteNameIsTaken()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var placed = await PlaceOrderAsync(app);

            await app.RunAsync(nameof(OrderPlacedViewModel.TryCancelOrderCommand));
            // Here the positive button declines the cancel, so the placed-order screen stays
            // current and the order keeps its status.
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Same(placed, app.Presenter.CurrentViewModel);

            // The same name is saved twice: the first attempt succeeds, the second is refused as a
            // duplicate, leaving one favorite.
            for (var attempt = 0; attempt < 2; attempt++)
            {
                await app.RunAsync(nameof(OrderPlacedViewModel.SaveAsFavoriteCommand));
                AppSession.Dialog().SetText("Afternoon tea");
                AppSession.Dialog().Click(DialogButtonType.Positive);
                Assert.Equal(attempt == 0 ? "Your favorite has been saved." : "You already have a favorite with this name.", AppSession.Dialog().Message);
                AppSession.Dialog().Click(DialogButtonType.Positive);
            }
            Assert.Single(app.Server.Users.Single(user => user.EmailAddress == "jordan@example.com").Faves);
            Assert.Equal("In Progress", app.Server.Orders[placed.Order.Id].Status);
        }

        [Fact]
        public async Task AHeldCurbsideOrderAsksForTheCarBeforeItIsFiredAndThenChecksIn()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await BasketWithAsync(app, CoffeeAndTea, "Iced Tea");
            await app.RunAsync(nameof(BasketViewModel.SetWantedManualFireCommand));
            await AppSession.Until(() => basket.CurrentBasket.TimeMode == TimeMode.ManualFire, "the held order time");
            var placed = await PlaceOrderAsync(app, basket);

            await app.RunAsync(nameof(OrderPlacedViewModel.ManualFireOrderCommand));
            var choices = await Loaded<ManualFireHandoffChoicesViewModel>(app);
            // Choosing curbside for a held order asks for the car details before it fires.
            await app.RunAsync(nameof(ManualFireHandoffChoicesViewModel.SelectHandoffModeCommand), choices.HandoffModes.Single(mode => mode.Mode == DeliveryMode.Curbside));
            var fields = await Loaded<ManualFireCustomFieldsViewModel>(app);
            // Continuing with no fields filled is refused for Make, and the order is not fired.
            await app.RunAsync(nameof(ManualFireCustomFieldsViewModel.ContinueCommand));
            Assert.Equal("Please enter a value for Make.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            Assert.Equal("Pending Manual Fire", app.Server.Orders[placed.Order.Id].Status);

            fields.CustomFields[0].Value = "Honda";
            fields.CustomFields[1].Value = "Civic";
            fields.CustomFields[2].Value = "Blue";
            // Make, Model and Color are enough; the empty plate is accepted here too.
            await app.RunAsync(nameof(ManualFireCustomFieldsViewModel.ContinueCommand));
            Assert.Equal("Your order has been sent to the kitchen.", AppSession.Dialog().Message);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            var details = await Loaded<OrderDetailsViewModel>(app);
            var order = app.Server.Orders[placed.Order.Id];
            // Firing for curbside updates the server order's status, handoff mode and first custom
            // field together.
            Assert.Equal(("In Progress", "curbside", "Honda"), (order.Status, order.DeliveryMode, order.CustomFields[0].Value));

            // Fired for curbside, the order now waits for "I'm here".
            Assert.True(details.OrderNeedsOloCheckin);
            // The command is started without awaiting so the dialog it raises can be read and
            // clicked; the task is awaited only after the click.
            var checkIn = app.RunAsync(nameof(OrderDetailsViewModel.OloCurbisdeArrivedCommand));
            Assert.Equal("You're checked in", AppSession.Dialog().Title);
            AppSession.Dialog().Click(DialogButtonType.Positive);
            await checkIn;
            // The order variable is the server's own order object, read again after check-in to
            // see the arrival status.
            Assert.Equal("Arrived", order.ArrivalStatus);
            Assert.False(details.OrderNeedsOloCheckin);
        }

        /// <summary>
        /// Waits for the screen and for its loading to finish.
        /// </summary>
        private static async Task<T> Loaded<T>(AppSession app) where T : ViewModelBase
        {
            // WaitFor returns the screen once it is shown; its loading can still be in progress,
            // hence the poll on IsLoading.
            var viewModel = app.WaitFor<T>();
            await AppSession.Until(() => !viewModel.IsLoading, typeof(T).Name + " to load");
            return viewModel;
        }

        /// <summary>
        /// Home's closest restaurant (Downtown), its menu, the product added with its defaults,
        /// then the basket.
        /// </summary>
        private static async Task<BasketViewModel> BasketWithAsync(AppSession app, long categoryId, string productName)
        {
            // The session starts on the home screen; the location service is started with false as
            // its parameter and the test polls until a closest restaurant is known.
            var home = app.WaitFor<HomeViewModel>();
            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            await AppSession.Until(() => home.ClosestLocation != null, "the closest restaurant");
            await app.RunAsync(nameof(HomeViewModel.ShowClosestLocationCommand));
            await Loaded<OrderSetupViewModel>(app);
            // Continuing from order setup opens the restaurant's menu, where AddToBasketAsync
            // begins.
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            return await AddToBasketAsync(app, categoryId, productName);
        }

        /// <summary>
        /// From the menu: the category, the product with its defaults, then the basket.
        /// </summary>
        private static async Task<BasketViewModel> AddToBasketAsync(AppSession app, long categoryId, string productName)
        {
            var menu = await Loaded<VendorMenuViewModel>(app);
            // The category is found by id in the loaded menu, then the product by name in that
            // category.
            await app.RunAsync(nameof(VendorMenuViewModel.SelectCategoryCommand), menu.Categories.First(c => c.Id == categoryId));
            var category = await Loaded<CategoryViewModel>(app);
            await app.RunAsync(nameof(CategoryViewModel.SelectProductCommand), category.Category.Products.First(p => p.Name == productName));
            var product = app.WaitFor<ProductViewModel>();
            // The product screen counts as loaded once its disclaimers are set, not by IsLoading.
            await AppSession.Until(() => product.Disclaimers != null, "the product to load");
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));

            // Adding returns to the menu and sets the product screen's basket; both must hold
            // before the basket is opened.
            await AppSession.Until(() => app.Presenter.CurrentViewModel is VendorMenuViewModel && product.CurrentBasket != null, "the product in the basket");
            await app.RunAsync(nameof(ViewModelBase.ViewCurrentBasketCommand));
            return await Loaded<BasketViewModel>(app);
        }

        /// <summary>
        /// Checks the basket out without upsells; a guest gives their details.
        /// </summary>
        private static async Task<PaymentOptionsViewModel> CheckoutAsync(AppSession app, BasketViewModel basket)
        {
            await app.RunAsync(nameof(BasketViewModel.CheckoutCommand));
            await Loaded<UpsellViewModel>(app);
            await app.RunAsync(nameof(UpsellViewModel.ContinueCheckoutCommand));
            // A basket with no current user belongs to a guest, and only a guest sees the details
            // screen; a signed-in user goes straight to payment.
            if (basket.CurrentUser == null)
            {
                var guest = await Loaded<GuestUserInfoViewModel>(app);
                guest.FirstName = "Riley";
                guest.LastName = "Guest";
                guest.EmailAddress = "riley@example.com";
                guest.ContactNumber = "(212) 555-0142";
                await app.RunAsync(nameof(GuestUserInfoViewModel.ContinueCommand));
            }
            return await Loaded<PaymentOptionsViewModel>(app);
        }

        /// <summary>
        /// An iced tea (or the given basket) checked out, paid in store and placed.
        /// </summary>
        private static async Task<OrderPlacedViewModel> PlaceOrderAsync(AppSession app, BasketViewModel basket = null)
        {
            // Without a basket, a fresh one with an iced tea is built from the home screen; with
            // one, checkout starts from it directly.
            return await PayInStoreAndPlaceAsync(app, await CheckoutAsync(app, basket ?? await BasketWithAsync(app, CoffeeAndTea, "Iced Tea")));
        }

        /// <summary>
        /// Pays the whole remaining balance in store, passes the phone screen and places the order,
        /// returning the placed-order screen. Used by PlaceOrderAsync and directly after a curbside
        /// checkout.
        /// </summary>
        private static async Task<OrderPlacedViewModel> PayInStoreAndPlaceAsync(AppSession app, PaymentOptionsViewModel payment)
        {
            await app.RunAsync(nameof(PaymentOptionsViewModel.SelectPaymentOptionCommand), payment.PaymentOptions.OfType<PayInStoreOption>().Single());
            await Loaded<PayWithPayInStoreViewModel>(app);
            await app.RunAsync(nameof(PayWithPayInStoreViewModel.AddPaymentCommand));
            var phone = await Loaded<CollectPhoneNumberViewModel>(app);
            // A number already on the phone screen, such as a guest's own, is kept; one is filled
            // in only when it is null.
            phone.PhoneNumber ??= "2125550199";
            await app.RunAsync(nameof(CollectPhoneNumberViewModel.ContinueCommand));
            await Loaded<PlaceOrderViewModel>(app);
            await app.RunAsync(nameof(PlaceOrderViewModel.PlaceOrderCommand));
            return await Loaded<OrderPlacedViewModel>(app);
        }
    }
}
