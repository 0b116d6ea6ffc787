/*
 * Shows view model requests and exposes the view model currently presented.
 */
using MvvmCross.Core.ViewModels;

namespace AppCore
{
    public interface IPresenter
    {
        IMvxViewModel CurrentViewModel { get; }

        void Show(MvxViewModelRequest request);
    }
}
