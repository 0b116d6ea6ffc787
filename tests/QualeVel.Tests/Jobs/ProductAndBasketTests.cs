/*
 * Tests for customising a product, working with the basket and spending loyalty rewards, driven
 * through the app's view models by an AppSession, with results checked both on screen and in the
 * baskets and memberships that app.Server holds. Each test starts its own session and reaches its
 * starting screen through the private helpers at the end. OpenProductAsync goes from home through
 * order setup into OpenProductFromMenuAsync, and OpenBasketWithAsync builds on it and ends in
 * WaitForBasketAsync. Every step waits for the expected view model, then waits until it has
 * finished loading, and only then runs the next command. A command that raises a confirmation is
 * started without awaiting, so that its dialog can be answered first.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MibeRex.Entities;
using MvvmCross.Platform;
using Xunit;

namespace QualeVel.Tests.Jobs
{
    /// <summary>
    /// J6 customise a product, J8 the basket, J14 loyalty rewards. J7 (scan a product code) has no
    /// way in here: the configured order mode opens the menu, not the scanner, and only a basket
    /// the scanner made (scan and pay) leads back to it.
    /// </summary>
    public class ProductAndBasketTests
    {
        /// <summary>
        /// Category ids for the menu, matched against menu.Categories by Id in
        /// OpenProductFromMenuAsync.
        /// </summary>
        private const long CoffeeAndTea = 11;
        private const long Sandwiches = 12;

        // J6
        [Fact]
        public async Task ACustomisedSandwichWithANestedChoiceGoesIntoANewBasketAtItsPrice()
        {
            // The session is disposed when the test ends, so no app state carries over into the
            // next test.
            await using var app = await AppSession.StartAsync();

            // The helper ends on the nested screen's Continue, and the product is added from
            // there.
            await AddSmokedTurkeySandwichWithAvocadoAsync(app);

            app.WaitFor<VendorMenuViewModel>();
            // A new basket is created on the server for this add, so exactly one basket should
            // exist.
            var basket = Assert.Single(app.Server.Baskets.Values);
            Assert.Equal(1001, basket.VendorId);
            var line = Assert.Single(basket.Products);
            // Sourdough (default), Roast Turkey, Avocado, and Smoked under the turkey.
            Assert.Equal(new long[] { 5111, 5121, 5131, 5192 }, line.Choices.Select(c => c.OptionId).OrderBy(id => id));
            // 8.50 sandwich + 0.50 smoked turkey + 1.25 avocado.
            Assert.Equal(10.25m, basket.SubTotal);
        }

        // J6, a group that takes quantities per choice
        [Fact]
        public async Task ExtraShotsAreCountedOnTheirOwnScreensAndPriced()
        {
            await using var app = await AppSession.StartAsync();
            var product = await OpenProductAsync(app, CoffeeAndTea, "Latte");

            // Tapping the group opens a separate selection screen rather than selecting options in
            // place.
            await app.RunAsync(nameof(ProductViewModel.ToggleOptionGroupCommand), product.OptionGroups.Single(g => g.Description == "Extra Shots"));
            var selectable = app.WaitFor<SelectableOptionsViewModel>();
            // Options can only be toggled once the screen has finished loading, so the test waits
            // for that first.
            await AppSession.Until(() => !selectable.IsLoading, "the shot choices");
            await app.RunAsync(nameof(SelectableOptionsViewModel.ToggleOptionCommand), Option(selectable, "Extra Shots", "Espresso Shot"));
            await app.RunAsync(nameof(SelectableOptionsViewModel.ContinueCommand));
            var quantities = app.WaitFor<QuantifiableOptionsViewModel>();
            await AppSession.Until(() => !quantities.IsLoading, "the shot quantities");
            // Only one shot type was picked, so the quantities screen holds exactly one
            // quantifiable option across all its groups.
            var shot = quantities.GroupedOptions.SelectMany(g => g).Single().Quantifiable;
            // The quantity is set directly, and the slider-dragged command is then run with the
            // option, as a drag would run it.
            shot.Quantity = 2;
            await app.RunAsync(nameof(QuantifiableOptionsViewModel.SliderDraggedCommand), shot);
            await app.RunAsync(nameof(QuantifiableOptionsViewModel.FinishCommand));
            // Finishing returns to the same product view model instance rather than to a new one,
            // so the choices made there are kept.
            Assert.Same(product, app.WaitFor<ProductViewModel>());

            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));

            app.WaitFor<VendorMenuViewModel>();
            var basket = Assert.Single(app.Server.Baskets.Values);
            // The espresso shot's choice on the server carries the count of 2, not two separate
            // choices.
            Assert.Equal(2, Assert.Single(basket.Products).Choices.Single(c => c.OptionId == 5031).Quantity);
            // 4.25 latte (small, whole milk) + 2 × 0.90.
            Assert.Equal(6.05m, basket.SubTotal);
        }

        // J8
        [Fact]
        public async Task TheBasketTakesACouponAQuantityChangeATimeAndARemoval()
        {
            await using var app = await AppSession.StartAsync();
            // Drip Coffee is added with its default choices at 2.50 each, which the later subtotal
            // of 7.50 for three confirms.
            var basket = await OpenBasketWithAsync(app, CoffeeAndTea, "Drip Coffee");
            var stored = Assert.Single(app.Server.Baskets.Values);

            // The coupon takes 10% here: 0.25 off a 2.50 subtotal.
            await app.RunAsync(nameof(BasketViewModel.ApplyCouponCommand), "WELCOME10");
            await AppSession.Until(() => basket.HasCouponDiscount, "the coupon");
            Assert.Equal(0.25m, stored.CouponDiscount);

            // Editing opens a separate edit screen for the line, and leaving it returns to a
            // basket screen.
            await app.RunAsync(nameof(BasketViewModel.EditProductCommand), basket.CurrentBasket.Products.Single());
            var edit = app.WaitFor<EditBasketProductViewModel>();
            await AppSession.Until(() => !edit.IsLoading, "the basket line");
            edit.Quantity = 3;
            await app.RunAsync(nameof(EditBasketProductViewModel.ContinueCommand));
            // The basket view model is fetched again after the edit, because the edit screen's
            // Continue brings a basket screen back.
            basket = await WaitForBasketAsync(app);
            Assert.Equal(3, stored.Products.Single().Quantity);
            // 3 × 2.50 = 7.50.
            Assert.Equal(7.50m, stored.SubTotal);

            // Two hours past the earliest allowed advance time gives a wanted time inside the
            // range the basket accepts.
            var wanted = basket.LocalAdvanceOrderTimeMinimum.AddHours(2);
            await app.RunAsync(nameof(BasketViewModel.SetWantedTimeCommand), wanted);
            // The wait also covers BasketUpdateInProgress, so the next command starts only after
            // this update has finished.
            await AppSession.Until(() => basket.CurrentBasket.TimeWanted == wanted && !basket.BasketUpdateInProgress, "the wanted time");
            Assert.Equal(wanted, stored.TimeWanted);

            await app.RunAsync(nameof(BasketViewModel.SetCurbsideCommand));
            await AppSession.Until(() => basket.CurrentBasket.DeliveryMode == DeliveryMode.Curbside, "the curbside handoff");
            // The view model uses the DeliveryMode enum, while the server stores the mode as the
            // lowercase string.
            Assert.Equal("curbside", stored.DeliveryMode);

            // With the line removed, HasProducts turns false and the stored basket is left with no
            // products.
            await app.RunAsync(nameof(BasketViewModel.RemoveProductCommand), basket.CurrentBasket.Products.Single());
            await AppSession.Until(() => !basket.HasProducts, "the removal");
            Assert.Empty(stored.Products);
        }

        // J14
        [Fact]
        public async Task ASignedInUserSpendsARewardInTheBasket()
        {
            await using var app = await AppSession.StartAsync();
            // Loyalty needs a signed-in user, so signing in happens before the basket is built.
            await AppSession.SignInAsync();
            var basket = await OpenBasketWithAsync(app, Sandwiches, "Grilled Cheese");
            // The rewards scheme loads after the basket, so the test waits for it before reading
            // the label.
            await AppSession.Until(() => basket.LoyaltyScheme != null, "the rewards scheme");
            Assert.True(basket.DisplayRewards);
            // The label shows the member's point balance before any reward is applied.
            Assert.Contains("320 points", basket.LoyaltyLabel);

            await app.RunAsync(nameof(BasketViewModel.LoyaltyCommand));
            var rewards = app.WaitFor<LoyaltyRewardsViewModel>();
            await AppSession.Until(() => !rewards.IsLoading, "the qualifying rewards");
            // A reward is picked by its reference, and the rewards screen applies it separately
            // with ApplyRewardsCommand.
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.SelectLoyaltyRewardCommand), rewards.LoyaltyRewards.Single(r => r.Reward.Reference == "RWD-2OFF"));
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.ApplyRewardsCommand));

            // Applying returns to the same basket view model instance.
            Assert.Same(basket, app.WaitFor<BasketViewModel>());
            var stored = Assert.Single(app.Server.Baskets.Values);
            await AppSession.Until(() => basket.HasAppliedRewards, "the applied reward");
            // Each applied reward is stored as a keyed record, and its reference is read by key.
            Assert.Equal("RWD-2OFF", (string)Assert.Single(stored.AppliedRewards)["reference"]);
            Assert.Equal(2.00m, stored.Discount);
            Assert.Equal("$2 Off", basket.RewardsAppliedDescription);
            // Once a reward is applied, the label offers to change rewards instead of showing the
            // balance.
            Assert.StartsWith("Change rewards", basket.LoyaltyLabel);

            // Picking the other reward swaps the applied one for it.
            await AppSession.Until(() => !basket.BasketUpdateInProgress, "the reward update");
            // The rewards screen opens again with the reward already applied marked as selected.
            await app.RunAsync(nameof(BasketViewModel.LoyaltyCommand));
            rewards = app.WaitFor<LoyaltyRewardsViewModel>();
            await AppSession.Until(() => !rewards.IsLoading, "the qualifying rewards");
            Assert.True(rewards.LoyaltyRewards.Single(r => r.Reward.Reference == "RWD-2OFF").IsSelected);
            // Selecting RWD-5OFF and applying leaves only that reward stored, as the Single
            // assertion then shows.
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.SelectLoyaltyRewardCommand), rewards.LoyaltyRewards.Single(r => r.Reward.Reference == "RWD-5OFF"));
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.ApplyRewardsCommand));
            // The basket description changes only after the server has swapped the reward, so the
            // test waits on it.
            await AppSession.Until(() => basket.RewardsAppliedDescription == "$5 Off", "the swapped reward");
            Assert.Equal("RWD-5OFF", (string)Assert.Single(stored.AppliedRewards)["reference"]);
            Assert.Equal(5.00m, stored.Discount);
        }

        // J6 rules: the product screen refuses an incomplete choice, and a refusal by the server is
        // shown while the screen stays.
        [Fact]
        public async Task TheProductScreenRefusesIncompleteChoicesAndShowsTheServersRefusal()
        {
            await using var app = await AppSession.StartAsync();
            var product = await OpenProductAsync(app, Sandwiches, "Build Your Own Sandwich");

            // No protein picked (the default turkey needs its own choices first).
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            // The dialog names the group that still lacks a choice, and the add does not go ahead.
            Assert.Contains("Protein", AnswerDialog());

            // Tofu satisfies the protein group without a nested screen, unlike Roast Turkey.
            await app.RunAsync(nameof(ProductViewModel.ToggleOptionCommand), Option(product, "Protein", "Tofu"));
            await app.RunAsync(nameof(ProductViewModel.ToggleOptionCommand), Option(product, "Add-ons", "Side Sauce"));
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            // Side Sauce carries a custom field that must be filled before Continue is accepted.
            Assert.Contains("Which sauce?", AnswerDialog());

            // The field's value is written straight onto the option, as typing into it would.
            Option(product, "Add-ons", "Side Sauce").Fields.Single().Value = "Chipotle";
            // 6 is above the server's limit of 5 for this product, so the server refuses the add.
            product.Quantity = 6;
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            Assert.Equal("You can order at most 5 Build Your Own Sandwich at a time.", AnswerDialog());
            // IsAddingToBasket stays true until the refused request finishes, so the test waits
            // before checking the screen.
            await AppSession.Until(() => !product.IsAddingToBasket, "the refused add");
            Assert.Same(product, app.Presenter.CurrentViewModel);
            // The refused add may leave a basket behind, so every basket is checked for being
            // empty rather than expecting none.
            Assert.All(app.Server.Baskets.Values, b => Assert.Empty(b.Products));

            // 2 is within the limit, so the same choices are added this time.
            product.Quantity = 2;
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            app.WaitFor<VendorMenuViewModel>();
            // More than one basket may exist after the refusal, so the one with products is picked
            // rather than asserting a single basket.
            var line = app.Server.Baskets.Values.Single(b => b.Products.Any()).Products.Single();
            // The custom field's text reaches the server on the Side Sauce choice, option 5134.
            Assert.Equal("Chipotle", line.Choices.Single(c => c.OptionId == 5134).CustomFields.Single().Value);
            Assert.Equal(2, line.Quantity);
        }

        // J8 rules: a coupon the server refuses leaves the basket as it was; the edit screen asks
        // before it removes a line.
        [Fact]
        public async Task ARefusedCouponChangesNothingAndRemovingFromTheEditScreenAsksFirst()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await OpenBasketWithAsync(app, CoffeeAndTea, "Drip Coffee");
            var stored = Assert.Single(app.Server.Baskets.Values);

            await app.RunAsync(nameof(BasketViewModel.ApplyCouponCommand), "TAKE5");
            // Drip Coffee at 2.50 is below the coupon's 20.00 minimum, so the server refuses it.
            Assert.Equal("This coupon needs an order of at least $20.00.", AnswerDialog());
            Assert.False(basket.HasCouponDiscount);
            // Neither the view model nor the stored basket gains a coupon.
            Assert.Null(stored.Coupon);

            await app.RunAsync(nameof(BasketViewModel.EditProductCommand), basket.CurrentBasket.Products.Single());
            var edit = app.WaitFor<EditBasketProductViewModel>();
            await AppSession.Until(() => !edit.IsLoading, "the basket line");
            // The command waits for the confirmation dialog, so the task is held and awaited only
            // after the dialog is answered.
            var cancel = app.RunAsync(nameof(EditBasketProductViewModel.RemoveProductCommand));
            AlertDialog.WaitForOpen(AppSession.Timeout).Click(DialogButtonType.Positive);  // Cancel
            await cancel;
            // Cancelling keeps the edit screen on top and the line in the basket.
            Assert.Same(edit, app.Presenter.CurrentViewModel);
            Assert.Single(stored.Products);

            var removal = app.RunAsync(nameof(EditBasketProductViewModel.RemoveProductCommand));
            AlertDialog.WaitForOpen(AppSession.Timeout).Click(DialogButtonType.Negative);  // Remove
            await removal;
            // Confirming the removal leaves the edit screen, and a basket screen with no products
            // comes back.
            basket = await WaitForBasketAsync(app);
            Assert.Empty(stored.Products);
            Assert.False(basket.HasProducts);
        }

        // J8 rule: the edit screen starts from the line's choices, nested ones included, and keeps
        // them when only the quantity changes.
        [Fact]
        public async Task EditingALineKeepsItsNestedChoices()
        {
            await using var app = await AppSession.StartAsync();
            await AddSmokedTurkeySandwichWithAvocadoAsync(app);
            var menu = app.WaitFor<VendorMenuViewModel>();
            // The menu has to finish loading before the basket can be opened from it.
            await AppSession.Until(() => !menu.IsLoading, "the menu");
            await app.RunAsync(nameof(VendorMenuViewModel.ViewCurrentBasketCommand));
            var basket = await WaitForBasketAsync(app);
            var stored = Assert.Single(app.Server.Baskets.Values);

            await app.RunAsync(nameof(BasketViewModel.EditProductCommand), basket.CurrentBasket.Products.Single());
            var edit = app.WaitFor<EditBasketProductViewModel>();
            await AppSession.Until(() => !edit.IsLoading, "the basket line");
            // The edit screen is filled from the stored line, so Roast Turkey starts selected
            // without any tap.
            Assert.True(Option(edit, "Protein", "Roast Turkey").IsSelected);
            // The nested Smoked choice, option 5192, is restored under Roast Turkey as its only
            // sub-option.
            Assert.Equal(new long[] { 5192 }, Option(edit, "Protein", "Roast Turkey").SelectedSubOptions.Select(o => o.Id));
            // Only the quantity changes, so every choice should be sent back unchanged.
            edit.Quantity = 2;
            await app.RunAsync(nameof(EditBasketProductViewModel.ContinueCommand));

            await WaitForBasketAsync(app);
            var line = Assert.Single(stored.Products);
            Assert.Equal(2, line.Quantity);
            // The same four option ids as at the first add show that no nested choice was dropped.
            Assert.Equal(new long[] { 5111, 5121, 5131, 5192 }, line.Choices.Select(c => c.OptionId).OrderBy(id => id));
            // 2 × 10.25 = 20.50.
            Assert.Equal(20.50m, stored.SubTotal);
        }

        // J8 rule: a guest moves the basket to delivery by typing an address; one outside the
        // delivery area is refused by the server and the basket stays as it was.
        [Fact]
        public async Task AGuestSendsTheBasketToATypedAddressInsideTheDeliveryArea()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await OpenBasketWithAsync(app, CoffeeAndTea, "Drip Coffee");
            var stored = Assert.Single(app.Server.Baskets.Values);

            // The first address is refused by the server as outside the delivery area.
            await TypeDeliveryAddressAsync(app, "250 West 40th Street", "10018");
            Assert.Equal("This address is outside the delivery area.", AnswerDialog());
            await AppSession.Until(() => !basket.BasketUpdateInProgress, "the refused address");
            // After the refusal the stored basket keeps its original pickup mode, and the view
            // model still has a mode that needs no address.
            Assert.Equal("pickup", stored.DeliveryMode);
            Assert.False(basket.CurrentDeliveryModeRequiresAddress);

            await TypeDeliveryAddressAsync(app, "20 Exchange Place", "10005");
            // The view model shows the address once the delivery mode is active.
            await AppSession.Until(() => basket.CurrentDeliveryModeRequiresAddress, "the delivery handoff");
            Assert.Equal("20 Exchange Place", basket.DeliveryAddress);
            Assert.Equal("delivery", stored.DeliveryMode);
            // Delivery adds a handoff charge of 3.99 to the stored basket.
            Assert.Equal(3.99m, stored.CustomerHandoffCharge);
        }

        // J8 rule: moving the basket to another restaurant names what that restaurant can't take
        // and opens the moved basket.
        [Fact]
        public async Task MovingTheBasketToAnotherRestaurantNamesWhatStaysBehind()
        {
            await using var app = await AppSession.StartAsync();
            var basket = await OpenBasketWithAsync(app, CoffeeAndTea, "Drip Coffee");
            // The basket screen leads back to the menu so that a second product can be added.
            await app.RunAsync(nameof(BasketViewModel.ViewMenuCommand));
            await OpenProductFromMenuAsync(app, Sandwiches, "Grilled Cheese");
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            // The basket view model opened earlier shows the second line, so one basket holds both
            // products.
            await AppSession.Until(() => basket.CurrentBasket.Products.Count == 2, "the second line");

            await app.RunAsync(nameof(VendorMenuViewModel.ViewCurrentBasketCommand));
            await WaitForBasketAsync(app);
            // Transferring opens a restaurant list, which fills in once nearby restaurants are
            // found.
            await app.RunAsync(nameof(BasketViewModel.TransferCommand));
            var locations = app.WaitFor<GetLocationResultViewModel>();
            await AppSession.Until(() => locations.Restaurants != null, "the nearby restaurants");
            // Restaurant 1002 is a different restaurant from the basket's current vendor 1001.
            await app.RunAsync(nameof(GetLocationResultViewModel.SelectRestaurantCommand), locations.Restaurants.Single(r => r.Id == 1002));
            // The dialog names the line the new restaurant can't take, and that line is not moved.
            Assert.Contains("Grilled Cheese", AnswerDialog());

            // The stack is cleared down to a new basket screen.
            Assert.NotNull(app.Presenter.WaitUntil(screen => app.Presenter.Stack.Count == 1 && screen is BasketViewModel, AppSession.Timeout));
            basket = await WaitForBasketAsync(app);
            // The new basket screen belongs to restaurant 1002 and holds only the Drip Coffee
            // line.
            Assert.Equal(1002, basket.Restaurant.Id);
            Assert.Equal("Drip Coffee", basket.CurrentBasket.Products.Single().Name);
            // The server stores the moved basket under the new id with vendor 1002.
            Assert.Equal(1002, app.Server.Baskets[basket.CurrentBasket.Id].VendorId);
        }

        // J14 rule: a coupon and a reward exclude each other, each way round.
        [Fact]
        public async Task RewardsReplaceACouponAndACouponReplacesRewards()
        {
            await using var app = await AppSession.StartAsync();
            await AppSession.SignInAsync();
            var basket = await OpenBasketWithAsync(app, Sandwiches, "Grilled Cheese");
            var stored = Assert.Single(app.Server.Baskets.Values);
            await AppSession.Until(() => basket.LoyaltyScheme != null, "the rewards scheme");
            // The coupon is applied first so that taking a reward has a coupon to replace.
            await app.RunAsync(nameof(BasketViewModel.ApplyCouponCommand), "WELCOME10");
            await AppSession.Until(() => basket.HasCouponDiscount, "the coupon");

            await app.RunAsync(nameof(BasketViewModel.LoyaltyCommand));
            // LoyaltyCommand asks before replacing a coupon, and the rewards screen opens only
            // after that is confirmed.
            AlertDialog.WaitForOpen(AppSession.Timeout).Click(DialogButtonType.Negative);  // OK, replace the coupon
            var rewards = app.WaitFor<LoyaltyRewardsViewModel>();
            await AppSession.Until(() => !rewards.IsLoading, "the qualifying rewards");
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.SelectLoyaltyRewardCommand), rewards.LoyaltyRewards.Single(r => r.Reward.Reference == "RWD-5OFF"));
            await app.RunAsync(nameof(LoyaltyRewardsViewModel.ApplyRewardsCommand));
            await AppSession.Until(() => basket.HasAppliedRewards && !basket.BasketUpdateInProgress, "the applied reward");
            // Applying the reward clears the coupon on the server, and the 5.00 reward discount
            // takes its place.
            Assert.Null(stored.Coupon);
            Assert.Equal(5.00m, stored.Discount);

            await app.RunAsync(nameof(BasketViewModel.ApplyCouponCommand), "WELCOME10");
            await AppSession.Until(() => basket.HasCouponDiscount, "the coupon again");
            Assert.Empty(stored.AppliedRewards);
            // Applying the coupon again clears all applied rewards and gives a coupon discount of
            // 0.68 on this basket.
            Assert.Equal(0.68m, stored.CouponDiscount);
        }

        // J14 rule: a user without a membership links one by its number first; a number the server
        // does not know is refused.
        [Fact]
        public async Task AUserWithoutAMembershipLinksOneByItsNumber()
        {
            await using var app = await AppSession.StartAsync();
            // Clearing the owner of membership 801 leaves the signed-in user without a membership,
            // so the basket offers linking instead of rewards.
            app.Server.Memberships.Single(m => m.Id == 801).Owner = null;
            await AppSession.SignInAsync();
            var basket = await OpenBasketWithAsync(app, Sandwiches, "Grilled Cheese");
            await AppSession.Until(() => basket.LoyaltyScheme != null, "the rewards scheme");
            // Without a membership the label asks the user to link one.
            Assert.Equal("Link your rewards", basket.LoyaltyLabel);

            await app.RunAsync(nameof(BasketViewModel.LoyaltyCommand));
            var ask = AlertDialog.WaitForOpen(AppSession.Timeout);
            // LoyaltyCommand opens a text dialog for the membership number, filled and confirmed
            // here.
            ask.SetText("99999999");
            ask.Click(DialogButtonType.Positive);
            // An unknown number is refused, and the scheme is still without a membership.
            Assert.Equal("We couldn't find a rewards account with that number.", AnswerDialog());
            Assert.Null(basket.LoyaltyScheme.Membership);

            await app.RunAsync(nameof(BasketViewModel.LoyaltyCommand));
            ask = AlertDialog.WaitForOpen(AppSession.Timeout);
            // A number the server knows links membership 802 to the signed-in user.
            ask.SetText("55550002");
            ask.Click(DialogButtonType.Positive);
            await AppSession.Until(() => basket.LoyaltyScheme?.Membership != null, "the linked membership");
            Assert.Equal(802, basket.LoyaltyScheme.Membership.Id);
            // Linking sets the membership's owner on the server to the signed-in user.
            Assert.Equal("jordan@example.com", app.Server.Memberships.Single(m => m.Id == 802).Owner);
        }

        /// <summary>
        /// Home's closest restaurant, its order setup as it comes, and its menu.
        /// </summary>
        private static async Task<ProductViewModel> OpenProductAsync(AppSession app, long categoryId, string productName)
        {
            // Every test begins on the home screen, which finds a closest restaurant once the
            // location command has run.
            var home = app.WaitFor<HomeViewModel>();
            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            await AppSession.Until(() => home.ClosestLocation != null, "the closest restaurant");
            await app.RunAsync(nameof(HomeViewModel.ShowClosestLocationCommand));
            var setup = app.WaitFor<OrderSetupViewModel>();
            await AppSession.Until(() => !setup.IsLoading, "the order setup");
            // The order setup is continued with whatever it loaded, and its Continue leads to the
            // menu.
            await app.RunAsync(nameof(OrderSetupViewModel.ContinueCommand));
            return await OpenProductFromMenuAsync(app, categoryId, productName);
        }

        /// <summary>
        /// Starts on the menu, opens the category by id and the product by exact name, and returns
        /// the product screen once it has loaded.
        /// </summary>
        private static async Task<ProductViewModel> OpenProductFromMenuAsync(AppSession app, long categoryId, string productName)
        {
            var menu = app.WaitFor<VendorMenuViewModel>();
            await AppSession.Until(() => !menu.IsLoading, "the menu");
            await app.RunAsync(nameof(VendorMenuViewModel.SelectCategoryCommand), menu.Categories.Single(c => c.Id == categoryId));
            var category = app.WaitFor<CategoryViewModel>();
            await AppSession.Until(() => !category.IsLoading, "the category");
            await app.RunAsync(nameof(CategoryViewModel.SelectProductCommand), category.Category.Products.Single(p => p.Name == productName));
            var product = app.WaitFor<ProductViewModel>();
            // A non-null Disclaimers marks the product as loaded.
            await AppSession.Until(() => product.Disclaimers != null, "the product");
            return product;
        }

        /// <summary>
        /// J6 as a user goes through it: the sandwich with smoked turkey (picked on the nested
        /// screen) and avocado, added to the basket.
        /// </summary>
        private static async Task AddSmokedTurkeySandwichWithAvocadoAsync(AppSession app)
        {
            // The basket is new, so this add also creates it on the server.
            var product = await OpenProductAsync(app, Sandwiches, "Build Your Own Sandwich");
            await app.RunAsync(nameof(ProductViewModel.ToggleOptionCommand), Option(product, "Add-ons", "Avocado"));
            // Roast Turkey has options of its own, so picking it opens the nested screen.
            await app.RunAsync(nameof(ProductViewModel.ToggleOptionCommand), Option(product, "Protein", "Roast Turkey"));
            // The nested screen lists Roast Turkey's own option groups, which appear once they
            // have loaded.
            var nested = app.WaitFor<NestedOptionsViewModel>();
            await AppSession.Until(() => nested.OptionGroups != null, "the turkey options");
            await app.RunAsync(nameof(NestedOptionsViewModel.ToggleOptionCommand), Option(nested, "Turkey Style", "Smoked"));
            // The protein group continues on its own (its metadata), so the product goes into the
            // basket with no Continue tap on the product screen.
            await app.RunAsync(nameof(NestedOptionsViewModel.ContinueCommand));
        }

        /// <summary>
        /// Adds the product with its default choices and opens the basket from the menu.
        /// </summary>
        private static async Task<BasketViewModel> OpenBasketWithAsync(AppSession app, long categoryId, string productName)
        {
            // The product screen is not kept, because its default choices are added unchanged.
            await OpenProductAsync(app, categoryId, productName);
            await app.RunAsync(nameof(ProductViewModel.ContinueCommand));
            var menu = app.WaitFor<VendorMenuViewModel>();
            await AppSession.Until(() => !menu.IsLoading, "the menu");
            await app.RunAsync(nameof(VendorMenuViewModel.ViewCurrentBasketCommand));
            return await WaitForBasketAsync(app);
        }

        /// <summary>
        /// Waits for the basket screen and its load, and returns the view model instance now on
        /// screen.
        /// </summary>
        private static async Task<BasketViewModel> WaitForBasketAsync(AppSession app)
        {
            var basket = app.WaitFor<BasketViewModel>();
            await AppSession.Until(() => !basket.IsLoading, "the basket");
            return basket;
        }

        /// <summary>
        /// Opens the address form from the basket screen, fills it and submits it, and returns
        /// without waiting for the server's answer.
        /// </summary>
        private static async Task TypeDeliveryAddressAsync(AppSession app, string street, string zip)
        {
            await app.RunAsync(nameof(BasketViewModel.ListDeliveryAddressesCommand));
            var form = app.WaitFor<AddNewDeliveryAddressViewModel>();
            // The form counts as ready once the delivery instructions show and loading is done.
            await AppSession.Until(() => form.ShowDeliveryInstructions && !form.IsLoading, "the address form");
            form.StreetAddress = street;
            // The city is the same for every call, and only the street and zip vary.
            form.City = "New York";
            form.ZipCode = zip;
            await app.RunAsync(nameof(AddNewDeliveryAddressViewModel.AddNewDeliveryAddressCommand));
        }

        /// <summary>
        /// Works for any screen with option groups (product, nested, selectable and edit), and
        /// throws unless both names match exactly one entry.
        /// </summary>
        private static IMenuOption Option(OptionGroupViewModelBase screen, string group, string option) =>
            screen.OptionGroups.Single(g => g.Description == group).Options.Single(o => o.Name == option);

        /// <summary>
        /// Closes the message the app shows and returns its text.
        /// </summary>
        private static string AnswerDialog()
        {
            // Used for messages that need only acknowledging, and the text is read after the
            // dialog has been answered.
            var dialog = AppSession.Dialog();
            dialog.Click(DialogButtonType.Positive);
            return dialog.Message;
        }
    }
}
