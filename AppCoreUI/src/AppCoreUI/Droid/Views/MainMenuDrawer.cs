using AppCore.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;

namespace AppCoreUI.Droid.Views
{
    /// <summary>
    /// Home's side menu: the menu button, or a swipe from the screen's edge, opens the main menu
    /// over Home.
    /// </summary>
    public class MainMenuDrawer
    {
        private readonly IMvxViewDispatcher _viewDispatcher;

        public MainMenuDrawer(IMvxViewDispatcher viewDispatcher)
        {
            _viewDispatcher = viewDispatcher;
        }

        public void Open()
        {
            _viewDispatcher.ShowViewModel(new MvxViewModelRequest(typeof(MainMenuViewModel), null, null));
        }
    }
}
