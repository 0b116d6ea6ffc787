using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Feedback
{
    /// <summary>
    /// Base of the in-app feedback screens: holds what the feedback is about (an order, when
    /// started from one), who sends it, and the text, and submits it through the user service.
    /// </summary>
    public abstract class FeedbackViewModelBase : ViewModelBase
    {
        public const int FeedbackTextError = 0;
        public const int FullNameError = 1;
        public const int EmailError = 2;

        private readonly IKeyValueStore _keyValueStore;
        private readonly IFeedbackDataProvider _feedbackDataProvider;

        private string _feedbackText;
        private string _fullName;
        private string _emailAddress;
        private bool _isSubmittingFeedback;

        protected FeedbackViewModelBase(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore, IFeedbackDataProvider feedbackDataProvider)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
            _feedbackDataProvider = feedbackDataProvider;
        }

        /// <summary>
        /// The order the feedback is about; its members are empty when started from the menu.
        /// </summary>
        public FeedbackData Data { get; private set; }

        public bool IsGuest => CurrentUser == null;

        public string FeedbackText
        {
            get => _feedbackText;
            set => SetProperty(ref _feedbackText, value);
        }

        /// <summary>
        /// Only asked of a guest.
        /// </summary>
        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        /// <summary>
        /// Only asked of a guest.
        /// </summary>
        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        public bool IsSubmittingFeedback
        {
            get => _isSubmittingFeedback;
            set => SetProperty(ref _isSubmittingFeedback, value);
        }

        /// <summary>
        /// A guest's name and e-mail are prefilled from the stored guest checkout details.
        /// </summary>
        protected void InitFeedback(FeedbackData data)
        {
            Data = data ?? new FeedbackData();

            if (!IsGuest)
                return;

            var guestUserDetails = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails);
            if (guestUserDetails != null)
            {
                FullName = $"{guestUserDetails.FirstName} {guestUserDetails.LastName}";
                EmailAddress = guestUserDetails.EmailAddress;
            }
        }

        /// <summary>
        /// Feedback about an order names the order and its restaurant. Otherwise the current
        /// restaurant and basket are named, when there are any. The screen closes after the
        /// thank-you message.
        /// </summary>
        protected async Task SubmitFeedback(FeedbackTarget target, FeedbackCategory category)
        {
            async Task Submit()
            {
                var builder = UserService.BuildFeedbackSubmission()
                    .About(target)
                    .Provide(category)
                    .WithFeedback(FeedbackText)
                    .WithExtraData(_feedbackDataProvider.GetData());

                if (IsGuest)
                    builder.ForGuest(FullName, EmailAddress);
                else
                    builder.ForUser(CurrentUser.AuthToken);

                if (!string.IsNullOrEmpty(Data.OrderId))
                {
                    var order = await UserService.GetOrder(Data.OrderId);
                    builder.WithOrder(order.Id)
                        .WithRestaurant(order.VendorId);
                }
                else
                {
                    if (StateManager.CurrentRestaurant != null)
                        builder.WithRestaurant(StateManager.CurrentRestaurant.Id);
                    if (CurrentBasket != null)
                        builder.WithBasket(CurrentBasket.Id);
                }

                await builder.SubmitAsync();
            }

            await SafeOperation(Submit(), () => IsSubmittingFeedback,
                onSuccess: () => OperationResult.ShowInfo(Language.GetText("Feedback_SubmitFeedback_ReportInfo"), () => Close(this)));
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. The caller sets CurrentCommand.
        /// </summary>
        protected CommandValidationResult ValidateFeedback()
        {
            if (string.IsNullOrWhiteSpace(FeedbackText))
                return CommandValidationLocalizedFailure("Feedback_Validation_ErrorMessage_FeedbackText", FeedbackTextError);

            if (IsGuest && string.IsNullOrWhiteSpace(FullName))
                return CommandValidationLocalizedFailure("Feedback_Validation_ErrorMessage_FullName", FullNameError);

            if (IsGuest && !EmailAddress.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("Feedback_Validation_ErrorMessage_EmailAddress", EmailError);

            return CommandValidationResult.Success();
        }

        public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
        {
            var bindings = new LoadingIndicatorBindings();
            bindings.Add(vm => ((FeedbackViewModelBase)vm).IsSubmittingFeedback, Language.GetText("Feedback_LoadingIndicator_Submitting"));
            return bindings;
        }

        /// <summary>
        /// Travels as navigation parameters, so it keeps a parameterless constructor and settable
        /// properties.
        /// </summary>
        public class FeedbackData
        {
            public FeedbackData()
            {
            }

            public FeedbackData(string oloId, string vendorName, string orderId)
            {
                OloId = oloId;
                VendorName = vendorName;
                OrderId = orderId;
            }

            public string OloId { get; set; }
            public string VendorName { get; set; }
            public string OrderId { get; set; }
        }
    }
}
