/*
 * Shared flow for screens that collect custom fields. A derived screen fills CustomFields and
 * supplies Continue and the loading text. ContinueCommand checks every field through the Validate
 * extension, then runs Continue under the IsValidatingOrder flag. The command is disabled while
 * that flag is true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Base of the screens that collect custom fields. ContinueCommand validates the fields, then
    /// runs Continue while IsValidatingOrder shows the loading text of the derived screen.
    /// </summary>
    public abstract class CustomFieldsViewModelBase : ViewModelBase
    {
        private IList<BindableCustomField> _customFields;
        private bool _isValidatingOrder;
        private ICommand _continueCommand;

        protected CustomFieldsViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            SearchService = searchService;
        }

        /// <summary>
        /// Kept for derived screens; this class does not use it.
        /// </summary>
        protected ISearchService SearchService { get; private set; }

        public IList<BindableCustomField> CustomFields
        {
            get => _customFields;
            set
            {
                _customFields = value;
                RaisePropertyChanged(() => CustomFields);
            }
        }

        public bool IsValidatingOrder
        {
            get => _isValidatingOrder;
            set
            {
                _isValidatingOrder = value;
                RaisePropertyChanged(() => IsValidatingOrder);
            }
        }

        /// <summary>
        /// Loading text shown while IsValidatingOrder is true.
        /// </summary>
        protected abstract string ValidatingOrderMessage { get; }

        protected abstract Task Continue();

        /// <summary>
        /// Continue() is called, so its task has already started, before it is handed to
        /// SafeOperation.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand
            ?? (_continueCommand = ValidatedCommand(async () =>
                    await SafeOperation(Continue(), () => IsValidatingOrder),
                ValidateCustomFields,
                () => !IsValidatingOrder));

        private CommandValidationResult ValidateCustomFields()
        {
            CurrentCommand = ContinueCommand;
            // Validate returns a pair; only its first item, a CommandValidationResult, is used
            // here.
            return CustomFields.Validate(Language).Item1;
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            // ValidatingOrderMessage is read from the derived screen each time the bindings are
            // built.
            bindings.Add(vm => ((CustomFieldsViewModelBase)vm).IsValidatingOrder, ValidatingOrderMessage);
            return bindings;
        }
    }
}
