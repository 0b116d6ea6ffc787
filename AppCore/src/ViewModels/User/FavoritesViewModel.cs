/*
 * Shows the user's saved favorites and lets them toggle edit mode, turn a favorite into a new
 * basket, or delete one after confirming. Init loads the list on a background task into Faves. The
 * order and delete commands run their service calls through SafeOperation with a busy flag, and
 * GetLoadingIndicatorBindings maps each flag to its own loading text. The commands record
 * themselves as CurrentCommand and report completion through PublishCommandFinishedMessage,
 * usually with the favorite's position in the list.
 */
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class FavoritesViewModel : ViewModelBase
    {
        public FavoritesViewModel(IMvxMessenger messenger,
                                 IBasketService basketService,
                                 Configuration.IAppConfiguration configuration,
                                 IUserService userService,
                                 ILogger logger,
                                 IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public async Task Init()
        {
            // Faves is assigned inside the background task, so it is already set when
            // SafeOperation runs InitResultSuccess; the collection is also the task's result.
            await SafeOperation(Task.Run(async () =>
                {
                    var faves = await UserService.ListFavorites();
                    return Faves = new ObservableCollection<Fave>(faves);
                }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        private ObservableCollection<Fave> _faves;
        private bool _isEditing = false;
        private bool _isOrderingFavorite;
        private bool _isDeletingFavorite;

        public ObservableCollection<Fave> Faves
        {
            get => _faves;
            set => SetProperty(ref _faves, value);
        }

        /// <summary>
        /// Reads the backing field, so this is false until a non-empty list has loaded. Its change
        /// is not raised by the Faves setter, so callers must raise it themselves, as the delete
        /// success path does.
        /// </summary>
        public bool HasFavorites => !_faves.IsNullOrEmpty();
        public string EditModeText => IsEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing");
        public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public bool IsOrderingFavorite
        {
            get => _isOrderingFavorite;
            set => SetProperty(ref _isOrderingFavorite, value);
        }

        public bool IsDeletingFavorite
        {
            get => _isDeletingFavorite;
            set => SetProperty(ref _isDeletingFavorite, value);
        }

        private ICommand _toggleEditModeCommand;
        public ICommand ToggleEditModeCommand => _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
        {
            CurrentCommand = ToggleEditModeCommand;
            IsEditing = !IsEditing;
            // EditModeText and EditModeAdaText both depend on IsEditing.
            RaisePropertyChanged(() => EditModeText);
            RaisePropertyChanged(() => EditModeAdaText);
            PublishCommandFinishedMessage(NoError);
        }));

        private ICommand _orderFavoriteCommand;
        public ICommand OrderFavoriteCommand => _orderFavoriteCommand ?? (_orderFavoriteCommand = new MvxCommand<Fave>(async fave =>
        {
            CurrentCommand = OrderFavoriteCommand;

            // The index is captured before any await, so later callbacks report the favorite's
            // original position even after the list has changed.
            var index = Faves.SafeIndexOf(fave);

            await SafeOperation(Task.Run(async () =>
            {
                //order the favorite
                await BasketService.CreateBasketFromFave(fave.Id);
            }), operationFlag: () => IsOrderingFavorite, errorHandler: error =>
            {
                // Only this failure path publishes the index; the success path navigates to the
                // basket without publishing a finished message.
                PublishCommandFinishedMessage(index);

                //don't show error alert for this operation
                return false;
            }, onSuccess: () =>
            {
                //log analytic event
                LogEvent("CreateBasket", "FromFavorite");

                //navigate to basket
                ShowViewModel<Checkout.BasketViewModel>();
                return OperationResult.NoMessage();
            });
        }));

        private ICommand _deleteFavoriteCommand;
        public ICommand DeleteFavoriteCommand => _deleteFavoriteCommand ?? (_deleteFavoriteCommand = new MvxCommand<Fave>(async fave =>
        {
            CurrentCommand = DeleteFavoriteCommand;

            var index = Faves.SafeIndexOf(fave);

            var choiceParams = new DialogParameters
            {
                Message = Language.GetText("Favorites_RemoveFavoritePrompt", fave.Name),
                NeutralButton = Language.GetText("Button_Cancel"),
                NegativeButton = Language.GetText("Button_Remove")
            };

            // Only the neutral Cancel button aborts; any other result, including the negative
            // Remove button, goes on to the delete.
            var removeChoice = await InputService.GetChoiceAsync(choiceParams);

            //if user cancelled, exit
            if (removeChoice == ButtonType.Neutral)
            {
                PublishCommandFinishedMessage(index);
                return;
            }

            await SafeOperation(Task.Run(async () =>
            {
                await UserService.DeleteFavorite(fave.Id);
            }), operationFlag: () => IsDeletingFavorite, errorHandler: exception =>
            {
                PublishCommandFinishedMessage(index);

                //don't show error alert for this operation
                return false;
            }, onSuccess: () =>
            {
                // The local list changes only after the service delete succeeds, so a failed
                // delete leaves Faves and edit mode untouched.
                Faves.Remove(fave);

                // Removing an item does not raise a change for the Faves property itself, and
                // HasFavorites is computed, so both are raised here so that bindings re-read them.
                RaisePropertyChanged(() => Faves);
                RaisePropertyChanged(() => HasFavorites);

                // Deleting the last favorite turns edit mode off.
                if (!HasFavorites)
                    IsEditing = false;

                // Keeps the reported index within the shrunken list when the deleted item was
                // last. Example: deleting index 2 of 3 leaves 2 items, so the index becomes 1.
                // Deleting the only item, index 0 of 1, gives -1.
                if (index >= Faves.Count())
                    index--;

                PublishCommandFinishedMessage(index);

                return OperationResult.NoMessage();
            });
        }));

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            // Each entry pairs a busy-flag expression with the localized text to show while that
            // flag is set; the casts assume bindings are evaluated against a FavoritesViewModel.
            var bindings = new LoadingIndicatorBindings();

            //override default loading indicator since we need to show a more specific page
            //for these long running operations
            bindings.Add(vm => ((FavoritesViewModel)vm).IsOrderingFavorite,
                         Language.GetText("Favorites_CreateOrder_Loading"));

            bindings.Add(vm => ((FavoritesViewModel)vm).IsDeletingFavorite,
                                     Language.GetText("Favorites_DeleteOrder_Loading"));

            return bindings;
        }
    }
}
