using Android.Content;
using AppCore;
using AppCore.Services;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace AppCoreUI.Droid.Views
{
    /// <summary>
    /// The activity Android starts for a link in the app's scheme (the manifest's intent filter):
    /// it hands the link on, on the main thread, to UrlProcessor with the app's presenter.
    /// </summary>
    public class LinkActivity
    {
        public void OnNewIntent(Intent intent)
        {
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(
                () => UrlProcessor.HandleNavigationResult(intent.Data, Mvx.Resolve<IPresenter>()));
        }
    }
}
