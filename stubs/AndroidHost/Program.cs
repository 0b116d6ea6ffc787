// Stand-in for the Android device that runs the app: creates the application context, places the device, starts the app through its Setup and, as a user would, lets the home screen find the closest restaurant; then delivers the link APP_LINK names, if any, as Android does for a link in the app's scheme.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCoreUI.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

// The data folder survives between runs, as the app's private folder does on a device.
var dataFolder = Environment.GetEnvironmentVariable("APP_DATA_DIR")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QualeVel");
var context = new Context(Path.Combine(AppContext.BaseDirectory, "Assets"), dataFolder)
{
    PermissionAnswer = Permission.Granted
};

// The device's position, as an emulator sets it; by default a street away from the Downtown
// restaurant of the stand-in server's seed.
var position = (Environment.GetEnvironmentVariable("APP_LOCATION") ?? "40.7138,-74.0065").Split(',');
var locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
locationManager.SetTestProviderLocation(double.Parse(position[0], CultureInfo.InvariantCulture), double.Parse(position[1], CultureInfo.InvariantCulture));

// Android starts the app on its main thread.
var started = new TaskCompletionSource();
new Handler(Looper.MainLooper).Post(() =>
{
    try
    {
        new QualeVel.Droid.Setup(context).Initialize();
        Mvx.Resolve<IMvxAppStart>().Start();
        started.SetResult();
    }
    catch (Exception exception)
    {
        started.SetException(exception);
    }
});
await started.Task;

var presenter = Mvx.Resolve<MvxAndroidViewPresenter>();
var home = presenter.WaitFor<HomeViewModel>(TimeSpan.FromSeconds(10));

// The home screen asks for the location permission and starts the location service; the first
// position makes it look up the closest restaurant.
await presenter.RunCommandAsync(nameof(HomeViewModel.StartLocationServiceCommand), false);
for (var waited = 0; home.ClosestLocation == null && waited < 100; waited++)
    await Task.Delay(100);

Console.WriteLine(MvxAndroidViewPresenter.Describe(home));
if (home.ClosestLocation == null)
{
    Console.WriteLine("No closest restaurant was found.");
    return 1;
}

// Android starts the app's link activity with the link, and the screen it leads to comes up.
var link = Environment.GetEnvironmentVariable("APP_LINK");
if (!string.IsNullOrEmpty(link))
{
    new LinkActivity().OnNewIntent(new Intent(Intent.ActionView, link));
    var linked = presenter.WaitUntil(viewModel => viewModel != home, TimeSpan.FromSeconds(10)) as ViewModelBase;
    for (var waited = 0; linked != null && linked.IsLoading && waited < 100; waited++)
        await Task.Delay(100);
    if (linked == null)
    {
        Console.WriteLine("The link led to no other screen.");
        return 1;
    }
    Console.WriteLine(MvxAndroidViewPresenter.Describe(linked));
}
return 0;
