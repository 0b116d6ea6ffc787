using System.Linq;
using System.Threading.Tasks;
using AppCore.ViewModels;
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
    }
}
