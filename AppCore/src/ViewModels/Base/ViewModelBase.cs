/*
 * Provides the shared base for the app's MvvmCross view models: it wires in the services, tracks
 * the loading state, and routes errors and messages to the user through the messenger. The
 * constructor resolves any service not passed in and subscribes to basket and user change
 * messages, and Dispose releases those subscriptions. A derived view model marks the end of
 * loading through InitResultSuccess or InitResultError, which feed FinishedLoading. Async work
 * runs through SafeOperation, which sets an optional progress property, reports failures through
 * ReportError and passes success results to ProcessOperationResult. Those paths publish a
 * command-finished message for CurrentCommand and then clear it. Sub view models get their results
 * back through a SubNavigationResultMessage matched on a per-call GUID message ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Commands;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Exceptions;
using AppCore.Extensions;
using AppCore.Instrumentation.Metrics;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Feedback;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.User;
using MvvmCross.Core.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;

namespace AppCore.ViewModels.Base
{
    public abstract class ViewModelBase : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Result codes carried by CommandFinishedMessage; GeneralError is also the default code
        /// passed to the after-close callback when a user-facing error is suppressed.
        /// </summary>
        public const int NoError = 0;
        public const int GeneralError = -1;
        /// <summary>
        /// Resolved from the container when the instance is created, so a LoadingIndicator must be
        /// registered before any view model is built.
        /// </summary>
        private readonly LoadingIndicator _loadingIndicator = Mvx.Resolve<LoadingIndicator>();
        /// <summary>
        /// Holds only the most recent sub view model result subscription; ShowSubViewModel replaces
        /// it and Dispose releases it.
        /// </summary>
        private MvxSubscriptionToken _subViewModelToken;
        private MvxSubscriptionToken _basketToken;
        private MvxSubscriptionToken _userToken;
        /// <summary>
        /// Set by InitSubViewModel when this instance was opened as a sub view model; ReturnResult
        /// does nothing while it is empty.
        /// </summary>
        private string _subViewModelMessageId;
        /// <summary>
        /// Left null for view models marked DoesNotRequireLoading, which also stops FinishedLoading
        /// from logging a load-time metric.
        /// </summary>
        private readonly Stopwatch _loadingStopwatch;
        private bool _isLoading;

        /// <summary>
        /// GUID message IDs of sub view models opened by ShowSubViewModel that have not yet
        /// returned a result; the result handler ignores any message whose ID is not listed here.
        /// </summary>
        internal IList<string> OpenMessageSubscriptions = new List<string>();

        protected ViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IMvxLanguageBinder languageBinder = null,
            IAccessibilityManager accessibilityManager = null,
            IStateManager stateManager = null,
            IDialogInputService inputService = null,
            IPermissionsService permissionsService = null)
        {
            // A view model starts in the loading state unless its class carries
            // DoesNotRequireLoadingAttribute, and LoadingSuccessful starts as the inverse, so a
            // class with no loading counts as already loaded.
            IsLoading = !this.HasAttribute<DoesNotRequireLoadingAttribute>();
            LoadingSuccessful = !IsLoading;

            // Use a stopwatch here because we won't know when InitAsync is complete until we receive
            // the Loading Complete callback, and we can't override IMvxViewModel.InitAsync
            if (IsLoading)
                _loadingStopwatch = Stopwatch.StartNew();

            Logger = logger;

            Configuration = configuration;
            Messenger = messenger;
            BasketService = basketService;
            UserService = userService;
            // Each optional service falls back to the container, which lets tests pass their own
            // instances while normal construction leaves these arguments null.
            Language = languageBinder ?? Mvx.Resolve<IMvxLanguageBinder>();
            AnalyticsEngine = analyticsEngine;
            AccessibilityManager = accessibilityManager ?? Mvx.Resolve<IAccessibilityManager>();
            StateManager = stateManager ?? Mvx.Resolve<IStateManager>();
            InputService = inputService ?? Mvx.Resolve<IDialogInputService>();
            PermissionsService = permissionsService ?? Mvx.Resolve<IPermissionsService>();

            // The curbside service is resolved only for the matching curbside provider; otherwise
            // FlyBuyService stays null and ProcessFlyBuyRedemptionCodeAsync returns at once.
            if (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy)
                FlyBuyService = Mvx.Resolve<IFlyBuyService>();

            // Basket and user data are read live through the services, so these handlers only
            // raise change notifications; a user change also calls the OnUserChanged hook for
            // derived classes.
            _basketToken = Messenger.Subscribe<BasketChangedMessage>(msg => RaisePropertyChanged(() => CurrentBasket));
            _userToken = Messenger.Subscribe<UserChangedMessage>(msg =>
            {
                RaisePropertyChanged(() => CurrentUser);
                OnUserChanged();
            });

            // We should always have a basket before entering a BasketRequiredAttribute. Close the ViewModel
            // if the BasketRequiredAttribute is present.
            if (CurrentBasket == null && this.HasAttribute<BasketRequiredAttribute>())
                Close(this);

            // We should always have a user ID anytime we enter a view model with the UserRequiredAttribute attribute
            if (!StateManager.IsUserLoggedIn && this.HasAttribute<UserRequiredAttribute>())
                Close(this);
        }

        public event EventHandler LoadingComplete;

        public ILogger Logger { get; private set; }

        public IMvxMessenger Messenger { get; private set; }

        protected IBasketService BasketService { get; private set; }
        protected IUserService UserService { get; private set; }
        public IAppConfiguration Configuration { get; private set; }
        public IMvxLanguageBinder Language { get; private set; }
        public IAnalyticsDispatcher AnalyticsEngine { get; private set; }
        public IAccessibilityManager AccessibilityManager { get; private set; }
        public IStateManager StateManager { get; private set; }
        public IDialogInputService InputService { get; private set; }
        public IPermissionsService PermissionsService { get; private set; }
        public IFlyBuyService FlyBuyService { get; private set; }

        /// <summary>
        /// Any exception from the analytics dispatcher is swallowed, so callers can log events from
        /// any code path without guarding the call.
        /// </summary>
        public void LogEvent(string category, string action, string label = "", decimal? value = null)
        {
            try
            {
                AnalyticsEngine.LogEvent(category, action, label, value);
            }
            catch
            {
                // Don't crash app if logging fails
            }
        }

        /// <summary>
        /// These read straight through the services on every access; the messenger handlers set up
        /// in the constructor raise their change notifications.
        /// </summary>
        public Basket CurrentBasket => BasketService.CurrentBasket;
        public bool DoesBasketExist => CurrentBasket != null;
        public Data.Entities.User CurrentUser => UserService.CurrentUser;

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool LoadingSuccessful { get; private set; }

        /// <summary>
        /// Clears IsLoading first, then either closes this view model on failure or raises
        /// LoadingComplete on success. The elapsed time is published as a metric only when a
        /// stopwatch was started in the constructor.
        /// </summary>
        protected void FinishedLoading(bool successful)
        {
            IsLoading = false;

            if (!successful)
                Close(this);
            else
                LoadingComplete?.Invoke(this, EventArgs.Empty);

            // Log the total load time (only when we're showing the loading indicator)
            if (_loadingIndicator != null && _loadingStopwatch != null)
            {
                _loadingStopwatch.Stop();
                var metric = new ViewModelLoadTimeMetric(GetType(), _loadingStopwatch.ElapsedMilliseconds, successful);
                LogMetric(metric);
            }
        }

        /// <summary>
        /// The error dialog is shown first, and FinishedLoading(false), which closes this view
        /// model, runs only when the dialog reports that it was closed.
        /// </summary>
        protected virtual bool InitResultError(Exception ex)
        {
            LoadingSuccessful = false;  // Report the failure that we will show an error below
            ReportError(ex, _ => FinishedLoading(false));
            // Returning true tells the caller that the failure was handled here.
            return true;// This means we've handled the event and don't need base code to re-try event logic
        }

        protected virtual OperationResult InitResultSuccess()
        {
            LoadingSuccessful = true;
            FinishedLoading(true);
            return OperationResult.NoMessage();
        }

        /// <summary>
        /// Empty hook that derived classes override to react when the view resumes.
        /// </summary>
        public virtual void OnResume() { }

        internal void LogMetric(TimedMetricBase timedMetric)
        {
            // Metrics are published on the messenger rather than sent directly, so whichever
            // subscriber handles MetricMessage records them.
            Messenger.Publish(new MetricMessage(this, timedMetric));
        }

        protected virtual void OnUserChanged()
        {
        }

        /// <summary>
        /// Subscribes to the result message before showing the target, so a result cannot arrive
        /// unheard. A fresh GUID is tagged onto the parameters and recorded as open; the handler
        /// accepts only a listed ID, then unsubscribes, removes the ID and casts the result to
        /// TResult. A second call replaces the subscription, so only the latest onResult stays
        /// subscribed. Returns whatever ShowViewModel returns.
        /// </summary>
        protected internal bool ShowSubViewModel<TSubViewModel, TResult>(SubViewModelParametersBase parameters, Action<TResult> onResult, Dictionary<string, string> presentationValues = null)
            where TSubViewModel : ViewModelBase, IReturn<TResult>
        {
            UnsubscribeSubViewModelToken();
            _subViewModelToken = Messenger.Subscribe<SubNavigationResultMessage>(msg =>
            {
                if (!OpenMessageSubscriptions.Contains(msg.MessageId))
                    return;
                UnsubscribeSubViewModelToken();
                OpenMessageSubscriptions.Remove(msg.MessageId);
                onResult((TResult)msg.Result);
            });

            parameters.MessageId = Guid.NewGuid().ToString();
            OpenMessageSubscriptions.Add(parameters.MessageId);

            var bundle = new MvxBundle(presentationValues);
            return ShowViewModel<TSubViewModel>(parameters, bundle);
        }

        protected internal void ShowPopupViewModel<TViewModel>(object parameters, Dictionary<string, string> presentationValues = null)
            where TViewModel : ViewModelBase
        {
            // The marker key is added to the caller's own dictionary when one is passed, and
            // Dictionary.Add throws if that key is already present.
            if (presentationValues == null)
                presentationValues = new Dictionary<string, string>();

            presentationValues.Add("__START_MODAL_STACK__", "");
            ShowViewModel<TViewModel>(parameters, new MvxBundle(presentationValues));
        }

        /// <summary>
        /// Each read builds a new command instance. Executing it does nothing while there is no
        /// current basket.
        /// </summary>
        public ICommand ViewCurrentBasketCommand => new MvxCommand(() =>
        {
            if (CurrentBasket == null)
                return;

            ShowViewModel<BasketViewModel>();
        });

        /// <summary>
        /// Defaults to closing; derived classes can override it to cancel in some other way.
        /// </summary>
        public virtual ICommand CancelCommand => CloseCommand;

        public ICommand CloseCommand => new MvxCommand(() => Close(this));

        /// <summary>
        /// Re-shows this same view model type with the clear-modal-stack marker in the presentation
        /// bundle.
        /// </summary>
        public ICommand ClearModalStackCommand => new MvxCommand(() => ClearModalStack(GetType()));

        /// <summary>
        /// The command whose completion PublishCommandFinishedMessage reports; it is set by derived
        /// code and cleared after each publish.
        /// </summary>
        public ICommand CurrentCommand { get; protected set; }

        /// <summary>
        /// These three helpers differ only in the marker key placed in the presentation bundle,
        /// always with an empty value; the presenter that reads the bundle decides what each marker
        /// does.
        /// </summary>
        protected void ClearStackAndShowViewModel(Type viewModelType, object parameterValues = null)
        {
            var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", "" } });
            ShowViewModel(viewModelType, parameterValues, bundle);
        }

        protected void ShowViewModelBackOrInPlace(Type viewModelType, object parameterValues = null)
        {
            var bundle = new MvxBundle(new Dictionary<string, string>() { { "__IN_PLACE__", "" } });
            ShowViewModel(viewModelType, parameterValues, bundle);
        }

        protected void ClearModalStack(Type viewModelType, object parameterValues = null)
        {
            var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_MODAL_STACK__", "" } });
            ShowViewModel(viewModelType, parameterValues, bundle);
        }

        /// <summary>
        /// Uses PublishCommandFinishedMessage as the after-close action, so a reported error also
        /// finishes CurrentCommand with GeneralError by default.
        /// </summary>
        internal void ReportError(Exception exception, bool suppressUserError = false, bool usePresentingViewControllerForAlerts = false, int afterCloseId = GeneralError)
        {
            ReportError(exception, PublishCommandFinishedMessage, suppressUserError, usePresentingViewControllerForAlerts, afterCloseId);
        }

        internal void ReportError(Exception exception, Action<int> afterCloseAction, bool suppressUserError = false, bool usePresentingViewControllerForAlerts = false, int afterCloseId = GeneralError)
        {
            // Only exceptions accepted by IsUserFriendlyException show their own message; all
            // others show the localized DefaultErrorMessage text.
            var message = IsUserFriendlyException(exception) ? exception.Message : Language.GetText("DefaultErrorMessage");
            // A circuit-breaker exception is shown even when suppression is requested. Otherwise
            // suppression skips the dialog and calls afterCloseAction at once with afterCloseId,
            // so the caller's continuation still runs.
            if (!suppressUserError || exception is NetworkCircuitBreakerException)
            {
                ReportUserError(message, afterCloseAction, usePresentingViewControllerForAlerts);
            }
            else
            {
                afterCloseAction(afterCloseId);
            }
            // The exception is logged in every case, whether or not the user saw a dialog.
            Logger.Error(exception);
        }

        /// <summary>
        /// Publishes only while CurrentCommand is set and then clears it, so repeated calls after
        /// one command yield a single CommandFinishedMessage.
        /// </summary>
        protected void PublishCommandFinishedMessage(int commandResultCode = NoError)
        {
            if (CurrentCommand != null)
            {
                Messenger.Publish(new CommandFinishedMessage(this, CurrentCommand, commandResultCode));
                CurrentCommand = null;
            }
        }

        /// <summary>
        /// The returned failure carries a callback that finishes CurrentCommand with errorCode once
        /// the validation message has been handled.
        /// </summary>
        public CommandValidationResult CommandValidationLocalizedFailure(string languageCode, int errorCode = GeneralError, params object[] languageParams)
        {
            return CommandValidationResult.Failure(Language.GetText(languageCode, languageParams), _ => PublishCommandFinishedMessage(errorCode));
        }

        public CommandValidationResult CommandValidationFailure(string message, int errorCode = GeneralError)
        {
            return CommandValidationResult.Failure(message, _ => PublishCommandFinishedMessage(errorCode));
        }

        /// <summary>
        /// Decides whether an exception's own text may be shown to the user instead of the generic
        /// message.
        /// </summary>
        private bool IsUserFriendlyException(Exception exception)
        {
            // A MellaniaApiException counts only when the API flagged it as customer-friendly.
            return exception is UserFacingException || exception is NetworkCircuitBreakerException || (exception as MellaniaApiException)?.IsCustomerFriendlyError == true;
        }

        /// <summary>
        /// Errors and info messages share one path: a UserMessage of the given type is published,
        /// and the finish action travels in the payload so it runs after the message is dismissed.
        /// </summary>
        private void ReportUserError(string message, Action<int> finishAction = null, bool usePresentingViewControllerForAlerts = false)
        {
            PublishMessage(UserMessageType.Error, new UserMessagePayload(message, finishAction, usePresentingViewControllerForAlerts: usePresentingViewControllerForAlerts));
        }

        public void ReportInfo(string message, Action<int> finishAction = null, bool usePresentingViewControllerForAlerts = false)
        {
            ReportInfo(new UserMessagePayload(message, finishAction, usePresentingViewControllerForAlerts: usePresentingViewControllerForAlerts));
        }

        private void ReportInfo(UserMessagePayload payload)
        {
            PublishMessage(UserMessageType.Info, payload);
        }

        private void PublishMessage(UserMessageType type, UserMessagePayload payload)
        {
            Messenger.Publish(new UserMessage(this, type, payload));
        }

        /// <summary>
        /// Runs an awaited operation with shared error handling. operationFlag is a lambda such as
        /// () =&gt; IsSaving; when its body names a property of this instance, that property is set
        /// to true while the operation runs and reset afterwards.
        /// </summary>
        protected async Task SafeOperation(
            Task operation,
            Expression<Func<bool>> operationFlag = null,
            bool suppressUserError = false,
            Func<Exception, bool> errorHandler = null,
            Func<OperationResult> onSuccess = null,
            Func<Task<OperationResult>> onSuccessAsync = null,
            bool usePresentingViewControllerForAlerts = false)
        {
            var memberSelectorExpression = operationFlag?.Body as MemberExpression;
            var property = memberSelectorExpression?.Member as PropertyInfo;

            // Any flag expression that is not a simple property access is ignored here, so no flag
            // is set.
            void SetOperationFlag(bool isInProgress)
            {
                if (operationFlag == null || memberSelectorExpression == null || property == null)
                    return;
                property.SetValue(this, isInProgress);
            }

            var successful = true;

            try
            {
                SetOperationFlag(true);
                await operation;
            }
            catch (Exception ex)
            {
                successful = false;
                // A handler that returns true takes over the error: no dialog is shown and
                // GeneralError is published for CurrentCommand. The finally block still runs after
                // this return, so the flag is reset and SafeOperationCompleted is raised with
                // successful false.
                if (errorHandler != null && errorHandler(ex))
                {
                    PublishCommandFinishedMessage(GeneralError);
                    return;
                }

                ReportError(ex, suppressUserError, usePresentingViewControllerForAlerts);

                // An invalid authentication token also drops the basket and the user and resets
                // navigation to the home screen, after the error has been reported.
                if (ex is MellaniaApiException apiError && apiError.Error.Code == ErrorCode.InvalidAuthenticationToken)
                {
                    BasketService.CloseBasket();
                    UserService.ClearUser();
                    ClearStackAndShowViewModel(typeof(HomeViewModel));
                }
            }
            finally
            {
                SetOperationFlag(false);
                if (successful)
                {
                    // onSuccessAsync runs only when onSuccess is missing or returns null. With
                    // onSuccess returning ShowInfo("Saved"), onSuccessAsync is skipped and "Saved"
                    // is shown; with both missing, the result is null and NoError is published at
                    // once.
                    var operationResult = onSuccess?.Invoke();
                    if (operationResult == null && onSuccessAsync != null)
                        operationResult = await onSuccessAsync();
                    ProcessOperationResult(operationResult, PublishCommandFinishedMessage, usePresentingViewControllerForAlerts);
                }

                // Raised on both success and failure. PropertyName is null when no usable flag
                // expression was given.
                SafeOperationCompleted?.Invoke(this, new SafeOperationCompletedEventArgs(property?.Name, successful));
            }
        }

        public event EventHandler<SafeOperationCompletedEventArgs> SafeOperationCompleted;

        /// <summary>
        /// Tells listeners which progress property, if any, belonged to the finished SafeOperation
        /// and whether it succeeded.
        /// </summary>
        public class SafeOperationCompletedEventArgs : EventArgs
        {
            public SafeOperationCompletedEventArgs(string propertyName, bool successful)
            {
                PropertyName = propertyName;
                Successful = successful;
            }

            public string PropertyName { get; }
            public bool Successful { get; }
        }

        /// <summary>
        /// Unlike SafeOperation, nothing is shown to the user and no command-finished message is
        /// sent. The error handler's return value is ignored and the exception is always logged,
        /// and an exception thrown by onSuccess is caught and logged the same way.
        /// </summary>
        protected async Task BackgroundSafeOperation(Task operation, Func<Exception, bool> errorHandler = null, Action onSuccess = null)
        {
            try
            {
                await operation;
                onSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(ex);
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A null result, or one that does not ask for display, finishes at once with NoError.
        /// Otherwise the message is shown and processingFinished receives the result's ResultCode
        /// only after the dialog closes, following the result's own AfterClose action.
        /// </summary>
        protected void ProcessOperationResult(OperationResult result, Action<int> processingFinished = null, bool usePresentingViewControllerForAlerts = false)
        {
            if (result == null || !result.DisplayMessage)
            {
                processingFinished?.Invoke(NoError);
            }
            else
            {
                void afterClose(int _)
                {
                    result.AfterClose?.Invoke();
                    processingFinished?.Invoke(result.ResultCode);
                }

                // An attached exception takes precedence over IsError, and it is passed through
                // ReportError so it gets the same friendly-message choice and logging as thrown
                // errors.
                if (result.Exception != null)
                    ReportError(result.Exception, afterClose, usePresentingViewControllerForAlerts: usePresentingViewControllerForAlerts);
                else if (result.IsError)
                    ReportUserError(result.Message, afterClose, usePresentingViewControllerForAlerts);
                else
                    ReportInfo(result.Message, afterClose, usePresentingViewControllerForAlerts);
            }
        }

        /// <summary>
        /// Both overloads build a ValidatedCommand that runs validate before execute and routes
        /// validation messages to ReportInfo.
        /// </summary>
        protected IMvxCommand ValidatedCommand(Action execute, Func<CommandValidationResult> validate, Func<bool> canExecute = null)
            => new ValidatedCommand(execute, validate, ReportInfo, canExecute);

        protected IMvxCommand ValidatedCommand<T>(Action<T> execute, Func<CommandValidationResult> validate, Func<bool> canExecute = null)
            => new ValidatedCommand<T>(execute, validate, ReportInfo, canExecute);

        /// <summary>
        /// Must be called by a view model opened through ShowSubViewModel so that ReturnResult can
        /// tag its reply with the caller's message ID.
        /// </summary>
        protected void InitSubViewModel(SubViewModelParametersBase parameters)
        {
            _subViewModelMessageId = parameters.MessageId;
        }

        /// <summary>
        /// Returns silently unless this instance was opened as a sub view model, implements an
        /// IReturn interface, and gets a result that fits its type argument. With
        /// IReturn&lt;int&gt;, a null result is dropped because int is a value type; with
        /// IReturn&lt;string&gt;, an int result is dropped because it is not assignable.
        /// </summary>
        protected internal void ReturnResult(object result)
        {
            if (string.IsNullOrWhiteSpace(_subViewModelMessageId))
                return;

            var returnInterface = this.ReturnInterface();
            if (returnInterface == null)
                return;

            var resultType = returnInterface.GenericTypeArguments.First();
            var resultTypeInfo = resultType.GetTypeInfo();
            if (result == null && resultTypeInfo.IsValueType ||
                result != null && !resultTypeInfo.IsAssignableFrom(result.GetType().GetTypeInfo()))
            {
                return;
            }

            // The view model asks to close itself before publishing, and the caller's handler then
            // receives the result through the messenger.
            Close(this);
            var message = new SubNavigationResultMessage(this, _subViewModelMessageId, result);
            Messenger.Publish(message);
        }

        /// <summary>
        /// Does nothing unless the order is pending a manual fire. A vendor that allows a handoff
        /// choice sends the user to the choice screen; otherwise the order is fired at once with no
        /// delivery mode and no custom fields.
        /// </summary>
        protected async Task<OperationResult> BeginManualFireOrder(OrderStatus order, Restaurant vendor)
        {
            if (order.Status != OrderState.PendingManualFire)
                return OperationResult.NoMessage();

            if (vendor.AllowHandoffChoiceAtManualFire)
            {
                ShowViewModel<ManualFireHandoffChoicesViewModel>(new ManualFireHandoffChoicesViewModel.NavigationParameters(order.Id));
                return OperationResult.NoMessage();
            }

            return await FinishManualFireOrder(order, null, null);
        }

        /// <summary>
        /// Checks the pending state again because this method is also called directly from the
        /// handoff choice flow. A failed fire returns an error result; on success the info
        /// message's after-close action resets the stack to this order's details.
        /// </summary>
        protected async Task<OperationResult> FinishManualFireOrder(OrderStatus order, DeliveryMode? deliveryMode, IList<BindableCustomField> customFields)
        {
            if (order.Status != OrderState.PendingManualFire)
                return OperationResult.NoMessage();

            if (!await UserService.ManualFireOrder(order, deliveryMode, customFields))
                return OperationResult.ShowError(Language.GetText("ManualFire_ErrorMessage"));

            void afterCloseAction()
            {
                var parameters = new OrderDetailsViewModel.NavigationParameters(order.Id);
                ClearStackAndShowViewModel(typeof(OrderDetailsViewModel), parameters);
            }

            return OperationResult.ShowInfo(Language.GetText("ManualFire_SuccessMessage"), afterCloseAction);
        }

        /// <summary>
        /// Returns null by default; derived classes return bindings to customise the loading
        /// indicator.
        /// </summary>
        public virtual LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            return null;
        }

        public void BindLoadingIndicator()
        {
            _loadingIndicator.Bind(this);
        }

        /// <summary>
        /// Any configured external-auth provider selects the external login screen, and Single()
        /// then requires the provider list to hold exactly one entry or it throws. Otherwise the
        /// standard login screen is used. The bool result reports whether login succeeded.
        /// </summary>
        protected bool ShowLoginSubViewModel(Action<bool> onResult, string title = null)
        {
            if (Configuration.AuthenticationProviders.Any(x => x.GetLoginProviderType() == LoginProviderType.ExternalAuth))
            {
                return ShowSubViewModel<ExternalLoginViewModel, bool>(new ExternalLoginViewModel.NavigationParameters(Configuration.AuthenticationProviders.Single(), Language, title), onResult);
            }
            return ShowSubViewModel<LoginViewModel, bool>(new LoginViewModel.NavigationParameters(title, Language), onResult);
        }

        /// <summary>
        /// A signed-in user goes straight to payment options. A guest goes to guest details when
        /// the restaurant supports guest ordering; otherwise the login sub view model opens, and
        /// payment options follow only if login succeeded and a user is now set.
        /// </summary>
        protected void BeginCheckout(Restaurant restaurant, IMvxBundle presentationBundle = null)
        {
            if (CurrentUser == null)
            {
                if (restaurant.SupportsGuestOrdering)
                {
                    ShowViewModel<GuestUserInfoViewModel>(null, presentationBundle);
                }
                else
                {
                    LogEvent("LoginView", "LoadedFromCheckout");
                    ShowLoginSubViewModel(successful =>
                    {
                        if (successful && CurrentUser != null)
                        {
                            ShowViewModel<PaymentOptionsViewModel>(null, presentationBundle);
                        }
                    });
                }
            }
            else
            {
                ShowViewModel<PaymentOptionsViewModel>(null, presentationBundle);
            }
        }

        /// <summary>
        /// The analytics label records whether a user is signed in. An empty feedback URL uses the
        /// in-app feedback screen, passing the order's details when an order is given; a configured
        /// URL opens in a web view built from the order and restaurant.
        /// </summary>
        protected void ShowFeedback(string logAction, OrderStatus order = null, Restaurant restaurant = null)
        {
            LogEvent("Feedback", logAction, CurrentUser == null ? "Guest" : "User");

            if (string.IsNullOrEmpty(Configuration.FeedbackUrl))
            {
                if (order != null)
                    ShowViewModel(typeof(FeedbackTargetViewModel), new FeedbackViewModelBase.FeedbackData(order.OloId, order.VendorName, order.Id));
                else
                    ShowViewModel(typeof(FeedbackTargetViewModel));
            }
            else
                ShowViewModel(typeof(WebViewModel), new WebViewModel.NavigationParameters(this.GetFeedbackUrl(order, restaurant), "Feedback"));
        }

        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// The derived OnDispose hook runs first, while the messenger subscriptions are still
        /// active; then each token is released and nulled, so a second Dispose call skips the
        /// unsubscribes.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
            if (_basketToken != null)
            {
                Messenger?.Unsubscribe<BasketChangedMessage>(_basketToken);
                _basketToken = null;
            }
            if (_userToken != null)
            {
                Messenger?.Unsubscribe<UserChangedMessage>(_userToken);
                _userToken = null;
            }
            UnsubscribeSubViewModelToken();

            AccessibilityManager?.Dispose();
        }

        private void UnsubscribeSubViewModelToken()
        {
            if (_subViewModelToken != null)
            {
                Messenger?.Unsubscribe<SubNavigationResultMessage>(_subViewModelToken);
                _subViewModelToken = null;
            }
        }

        /// <summary>
        /// Returns true only when every condition holds: the order is pending check-in, its status
        /// is the enum's default value, location permission is denied, the curbside provider
        /// matches, and the order's handoff mode supports curbside.
        /// </summary>
        public async Task<bool> GetPendingCheckInStatusForOrderAsync(OrderStatus order)
        {
            if (StateManager.OrderIdsPendingCheckIn.Contains(order.OloId) && order.Status == default(OrderState))
            {
                var locationPermissionDenied = await PermissionsService.PermissionDeniedAsync(Plugin.Permissions.Abstractions.Permission.Location);
                return locationPermissionDenied && Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy && Configuration.CurbsideSupportedHandoffModes.Contains(order.DeliveryMode);
            }

            return false;
        }

        /// <summary>
        /// Reads the redemption code from the "r" query parameter and returns quietly when there is
        /// no curbside service or no code. A claim that returns no order ID shows a failure
        /// message. A successful claim stores any new customer token and, when location is denied,
        /// marks the order as pending check-in with a message that differs for signed-in users and
        /// guests.
        /// </summary>
        public async Task ProcessFlyBuyRedemptionCodeAsync(Uri flyBuyUri)
        {
            if (FlyBuyService == null) return;

            LogEvent("FlyBuy", "OrderRedemption", "Started");
            var queryDictionary = flyBuyUri.GetQueryStringDictionary();
            queryDictionary.TryGetValue("r", out var redemptionCode);
            if (string.IsNullOrEmpty(redemptionCode)) return;

            var redemptionPayload = await FlyBuyService.ClaimRedemptionCodeAsync(redemptionCode, StateManager.FlyBuyCustomerToken);

            string message = string.Empty;
            string title = string.Empty;

            if (redemptionPayload == null || string.IsNullOrEmpty(redemptionPayload.OrderId))
            {
                message = Language.GetText("FlyBuy_UnsuccessfulOrderRedemption_Message");
                LogEvent("FlyBuy", "OrderRedemption", "Unsuccessful");
            }
            else
            {
                if (!string.IsNullOrEmpty(redemptionPayload.FlyBuyCustomerToken))
                    StateManager.FlyBuyCustomerToken = redemptionPayload.FlyBuyCustomerToken;

                title = Language.GetText("FlyBuy_SuccessfulOrderRedemption_ThankYou_Title");
                if (await PermissionsService.PermissionDeniedAsync(Plugin.Permissions.Abstractions.Permission.Location))
                {
                    StateManager.AddOrderIdPendingCheckIn(redemptionPayload.OrderId);
                    if (StateManager.IsUserLoggedIn)
                    {
                        message = Language.GetText("FlyBuy_SuccessfulOrderRedemption_LocationDenied_ThankYouMessage");
                    }
                    else
                    {
                        message = Language.GetText("FlyBuy_SuccessfulOrderRedemption_LocationDenied_Guest_Message");
                    }

                }
                LogEvent("FlyBuy", "OrderRedemption", "Successful");
            }
            
            // The dialog is posted to the main thread because this method may resume on a
            // background thread after the awaits. It is shown in every case that gets this far,
            // with whatever message and title were chosen above.
            Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>().RequestMainThreadAction(
                async () =>
                {
                    await InputService.GetChoiceAsync(new DialogParameters
                    {
                        Message = message,
                        Title = title,
                        PositiveButton = Language.GetText("Button_Ok")
                    });
                });
        }
    }
}
