using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using AppCore.Converters;
using AppCore.Data.Entities;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;

namespace QualeVel.Tests.Jobs
{
    public class StartTests
    {
        [Fact]
        public async Task TheAppStartsOnHomeWithTheConfiguredMenuAndFindsTheClosestRestaurant()
        {
            await using var app = await AppSession.StartAsync();

            var home = app.WaitFor<HomeViewModel>();
            // A guest sees the configured entries that need no sign-in and no stored order.
            Assert.Equal(new[] { "Start new order" }, home.MenuItems.Select(item => item.Text));

            await app.RunAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
            await AppSession.Until(() => home.ClosestLocation != null, "the closest restaurant");
            Assert.Equal(1001, home.ClosestLocation.Id);
        }

        // An error message that carries only its text is shown as an error all the same.
        [Fact]
        public async Task AnErrorMessageWithOnlyItsTextIsShown()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();

            Mvx.Resolve<IMvxMessenger>().Publish(new UserMessage(this, UserMessageType.Error, "The kitchen is closed."));
            Assert.Equal("The kitchen is closed.", AppSession.Dialog().Message);
        }

        [Fact]
        public async Task HomeIgnoresAStoredLinkThatIsNotAnAbsoluteAddress()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();
            Mvx.Resolve<IStateManager>().DeepLinkUrl = "menu/sample-cafe-midtown";

            // What escapes a tap is written to the error output when the main thread gets to it.
            var errors = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(errors);
            try
            {
                await app.RunAsync(nameof(HomeViewModel.HandleDeepLinkCommand));
                var drained = new TaskCompletionSource<bool>();
                new Handler(Looper.MainLooper).Post(() => drained.SetResult(true));
                await drained.Task;
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.DoesNotContain(nameof(UriFormatException), errors.ToString());
            Assert.IsType<HomeViewModel>(app.Presenter.CurrentViewModel);
        }

        // Views bind these before their data loads: the card number of an empty form, a restaurant
        // row not yet filled.
        [Fact]
        public async Task BoundConvertersShowNoTextBeforeTheirDataLoads()
        {
            await using var app = await AppSession.StartAsync();
            app.WaitFor<HomeViewModel>();

            Assert.Equal("", new CreditCardNumberValueConverter().Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("", Mvx.IocConstruct<VendorAttributesValueConverter>().Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
