/*
 * Edits a product line that is already in the basket. Init finds the line by its id, copies its
 * quantity, special instructions, recipient and choices into the base product state, and loads the
 * product. The continue commands validate the selections, send the update to the basket service,
 * then go to the basket view. The remove command asks for confirmation, deletes the line and
 * closes this view model. IsUpdatingBasket disables both continue commands, is handed to
 * SafeOperation on the update and remove paths, and drives the loading indicator.
 */
using AppCore.Data.Entities;
using AppCore.ViewModels.Shared;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System.Linq;
using System.Windows.Input;
using System;
using AppCore.Services;
using AppCore.ViewModels.Checkout;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.ViewModels.Annotations;

namespace AppCore.ViewModels.Vendor
{
    [BasketRequired]
    public class EditBasketProductViewModel : ProductViewModelBase
    {
        public class NavigationParameters
        {
            /// <summary>
            /// This is the basket line's id, not the catalogue product id, which is read from the
            /// line's ProductId during Init.
            /// </summary>
            public long Id { get; set; }

            public NavigationParameters() 
            {
            
            }
            /// <summary>
            /// The parameterless constructor leaves Id at zero.
            /// </summary>
            public NavigationParameters(long id)
            {
            
                Id = id;
            }
        }

        private bool _isUpdatingBasket;
        private ICommand _continueCommand;
        private ICommand _autoContinueCommand;
        private ICommand _removeProductCommand;

        public bool IsUpdatingBasket
        {
            get
            {
                return _isUpdatingBasket;
            }
            set
            {
                _isUpdatingBasket = value;
                // Raising the change lets the command predicates and the loading indicator binding
                // pick up the new state.
                RaisePropertyChanged(() => IsUpdatingBasket);
            }
        }

        public EditBasketProductViewModel(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService, IOptionGroupManager optionGroupManager, 
            ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, optionGroupManager, searchService, logger, analyticsEngine)
        {
        }

        public async Task Init(NavigationParameters parameters)
        {

            // Set before the background load, so the update and remove paths have the line id even
            // when loading fails.
            BasketProductId = parameters.Id;
            await SafeOperation(Task.Run(async () =>
            {
                // Single throws if no line has this id, or if more than one does.
                var basketProduct = CurrentBasket.Products.Single(product => product.Id == parameters.Id);
                Quantity = basketProduct.Quantity;
                SpecialInstructions = basketProduct.SpecialInstructions;
                RecipientName = basketProduct.Recipient;
                // The line's existing choices go in as selectedChoices, so Initialize receives the
                // options chosen before.
                await Initialize(basketProduct.ProductId, CurrentBasket.VendorId, selectedChoices: basketProduct.Choices);

                // Throwing inside the task hands the localized not-available message to
                // SafeOperation's error path rather than leaving an empty product on screen.
                if (Product == null)
                {
                    throw new Data.Exceptions.UserFacingException(Language.GetText("EditBasketProduct_ProductNotAvailableMessage"));
                }

            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
        }

        public override ICommand ContinueCommand
        {
            // Created once on first access; the body checks CanExecute again because the
            // IsUpdatingBasket predicate can change between binding and execution.
            get => _continueCommand ?? (_continueCommand = ValidatedCommand(
                        async () =>
                        {
                            if (_continueCommand.CanExecute(null)) await UpdateBasket();
                        },
                        ValidateForContinueCommand,
                        () => !IsUpdatingBasket));
        }

        /// <summary>
        /// Behaves the same as ContinueCommand and shares its validation.
        /// </summary>
        public override ICommand AutoContinueCommand
        {
            get => _autoContinueCommand ?? (_autoContinueCommand = ValidatedCommand(
                        async () =>
                        {
                            if (_autoContinueCommand.CanExecute(null)) await UpdateBasket();
                        },
                        ValidateForContinueCommand,
                        () => !IsUpdatingBasket));
        }

        private async Task UpdateBasket()
        {
            // Navigation runs while holding the basket service's WarningSemaphore, and the option
            // selection cache is cleared before leaving.
            Func<Task<OperationResult>> successCallback = async () =>
            {
                await BasketService.WarningSemaphore.WaitAsync();
                StateManager.OptionSelectionItemsCache = null;
                ShowViewModelBackOrInPlace(typeof(BasketViewModel));
                BasketService.WarningSemaphore.Release();
                return OperationResult.NoMessage();
            };

            // The loading indicator is bound only once nested options have loaded.
            if (NestedOptionsLoaded)
            {
                BindLoadingIndicator();
            }

            // Provides both the option list and the custom field values sent in the update.
            var selectedOptions = GetBasketReadySelectedOptions();

            // Sends the line id with the product id, so the existing line is updated.
            await SafeOperation(
                BasketService.UpdateBasketProduct(BasketProductId, Product.Id, Quantity, selectedOptions.Options,
                    SpecialInstructions, selectedOptions.CustomFieldValues, RecipientName),
                () => IsUpdatingBasket, onSuccessAsync: successCallback);
        }

        public ICommand RemoveProductCommand
        {
            get => _removeProductCommand ?? 
                (_removeProductCommand = new MvxAsyncCommand(async () =>
                {
                    CurrentCommand = RemoveProductCommand;
                    // Remove is the negative button and Cancel the positive one, so removal
                    // proceeds only on a Negative response.
                    var choiceParams = new DialogParameters
                    {
                        Message = Language.GetText("EditBasketProduct_RemoveItem"),
                        NegativeButton = Language.GetText("Button_Remove"),
                        PositiveButton = Language.GetText("Button_Cancel")
                    };
                    var userResponse = await InputService.GetChoiceAsync(choiceParams);
                    if (userResponse == ButtonType.Negative)
                    {
                        await SafeOperation(Task.Run(async () =>
                    {
                        await BasketService.RemoveBasketProduct(BasketProductId);
                    }),
                            () => IsUpdatingBasket,
                            onSuccessAsync: OnRemoveProductSuccess);
                    }
                    else
                    {
                        // Dismissing the dialog reports the command as cancelled.
                        PublishCommandFinishedMessage(NoMessageOptions.CommandCancelled);
                    }
                }));
        }

        private async Task<OperationResult> OnRemoveProductSuccess()
        {
            // Closing happens while holding the same semaphore used when navigating after an
            // update.
            await BasketService.WarningSemaphore.WaitAsync();
            Close(this);
            BasketService.WarningSemaphore.Release();
            return OperationResult.NoMessage();
        }

        private CommandValidationResult ValidateForContinueCommand()
        {
            // CurrentCommand is always set to ContinueCommand here, even when the auto-continue
            // command runs this validation.
            CurrentCommand = ContinueCommand;
            var validationResult = ValidateSelections();
            if (validationResult.IsValid)
                return validationResult;

            // On failure the original result is wrapped, and its error handler reports the command
            // as invalid.
            return CommandValidationResult.Failure(validationResult,
                onError: _ => PublishCommandFinishedMessage(NoMessageOptions.CommandInvalid));
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // The view model is cast back to this type, so the loading text shows while
            // IsUpdatingBasket is true.
            bindings.Add(vm => ((EditBasketProductViewModel)vm).IsUpdatingBasket, Language.GetText("BasketCustomFields_Loading"));

            return bindings;
        }
    }
}
