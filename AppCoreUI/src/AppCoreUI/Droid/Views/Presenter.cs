using AppCore;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;

namespace AppCoreUI.Droid.Views
{
    /// <summary>
    /// The app's presenter, which the platform hands to UrlProcessor when a link opens the app.
    /// </summary>
    public class Presenter : MvxAndroidViewPresenter, IPresenter
    {
        public void Show(MvxViewModelRequest request)
        {
            ShowViewModel(request);
        }
    }
}
