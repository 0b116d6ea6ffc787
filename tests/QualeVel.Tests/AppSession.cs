using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using AppCore.Services;
using Microsoft.AspNetCore.Builder;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using OrderingApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QualeVel.Tests
{
    /// <summary>
    /// The app as a user runs it: the stand-in server on a free loopback port of this process, and
    /// the app started through QualeVel.Droid.Setup, pointed at it, on a device placed near the
    /// Downtown restaurant of the seed.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly WebApplication _server;
        private readonly string _dataFolder;

        private AppSession(WebApplication server, string dataFolder, Context context)
        {
            _server = server;
            _dataFolder = dataFolder;
            Context = context;
        }

        public Context Context { get; }

        public MvxAndroidViewPresenter Presenter => Mvx.Resolve<MvxAndroidViewPresenter>();

        public OrderingState Server => (OrderingState)_server.Services.GetService(typeof(OrderingState));

        public static async Task<AppSession> StartAsync(double latitude = 40.7138, double longitude = -74.0065)
        {
            var server = OrderingApiServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("APP_ENVIRONMENT", "OnDemand");
            Environment.SetEnvironmentVariable("APP_ONDEMAND_URL", server.Urls.First() + "/v1.1/");

            foreach (var dialog in AlertDialog.Open.ToList())
                dialog.Dismiss();

            var dataFolder = Path.Combine(Path.GetTempPath(), "qualevel-tests-" + Guid.NewGuid().ToString("N"));
            var context = new Context(Path.Combine(AppContext.BaseDirectory, "Assets"), dataFolder)
            {
                PermissionAnswer = Permission.Granted
            };
            ((LocationManager)context.GetSystemService(Context.LocationService)).SetTestProviderLocation(latitude, longitude);

            // Android starts the app on its main thread.
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    new Droid.Setup(context).Initialize();
                    Mvx.Resolve<IMvxAppStart>().Start();
                    started.SetResult(true);
                }
                catch (Exception exception)
                {
                    started.SetException(exception);
                }
            });
            await started.Task;
            return new AppSession(server, dataFolder, context);
        }

        public TViewModel WaitFor<TViewModel>() where TViewModel : class, IMvxViewModel
        {
            var viewModel = Presenter.WaitFor<TViewModel>(Timeout);
            Assert.True(viewModel != null, $"{typeof(TViewModel).Name} was not shown; the screen is {Presenter.CurrentViewModel?.GetType().Name}.");
            return viewModel;
        }

        public Task RunAsync(string commandName, object parameter = null) => Presenter.RunCommandAsync(commandName, parameter);

        /// <summary>
        /// The server goes away, so every call the app makes from now on fails.
        /// </summary>
        public Task StopServerAsync() => _server.StopAsync();

        /// <summary>
        /// Signs in the seed's user through the app's own user service, as a setup step of the jobs
        /// that need a user.
        /// </summary>
        public static Task SignInAsync() => Mvx.Resolve<IUserService>().Login("jordan@example.com", "Sample123!");

        /// <summary>
        /// The dialog on top, once one shows.
        /// </summary>
        public static AlertDialog Dialog()
        {
            var dialog = AlertDialog.WaitForOpen(Timeout);
            Assert.True(dialog != null, "No dialog was shown.");
            return dialog;
        }

        /// <summary>
        /// Waits for the condition a screen reaches once its background work has finished.
        /// </summary>
        public static async Task Until(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition() && DateTime.UtcNow < deadline)
                await Task.Delay(25);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        public async ValueTask DisposeAsync()
        {
            await _server.StopAsync();
            await _server.DisposeAsync();
            // Work the app still has in flight may write there meanwhile; a folder left behind is
            // only a temporary one.
            try
            {
                Directory.Delete(_dataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
