/*
 * Feedback screen where the user chooses a target and a category from every value of the two
 * enums. Init passes the order data to the base. SubmitFeedbackCommand validates through
 * ValidateFeedback, then submits with the two selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Feedback
{
    /// <summary>
    /// In-app feedback: the user picks what the feedback is about and what kind it is, writes it
    /// and sends it.
    /// </summary>
    [DoesNotRequireLoading]
    public class FeedbackTargetViewModel : FeedbackViewModelBase
    {
        private FeedbackTarget _selectedTarget;
        private FeedbackCategory _selectedCategory;
        private ICommand _submitFeedbackCommand;

        public FeedbackTargetViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService,
            ILogger logger, IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore, IFeedbackDataProvider feedbackDataProvider)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore, feedbackDataProvider)
        {
        }

        /// <summary>
        /// Enum.GetValues lists the values sorted by their underlying numbers.
        /// </summary>
        public IList<FeedbackTarget> Targets { get; } = Enum.GetValues(typeof(FeedbackTarget)).Cast<FeedbackTarget>().ToList();

        public IList<FeedbackCategory> Categories { get; } = Enum.GetValues(typeof(FeedbackCategory)).Cast<FeedbackCategory>().ToList();

        /// <summary>
        /// Holds the enum's zero value until the user picks one.
        /// </summary>
        public FeedbackTarget SelectedTarget
        {
            get => _selectedTarget;
            set => SetProperty(ref _selectedTarget, value);
        }

        public FeedbackCategory SelectedCategory
        {
            get => _selectedCategory;
            set => SetProperty(ref _selectedCategory, value);
        }

        /// <summary>
        /// Null data means the feedback is not about an order; the base replaces it with an empty
        /// FeedbackData.
        /// </summary>
        public void Init(FeedbackData data)
        {
            InitFeedback(data);
        }

        public ICommand SubmitFeedbackCommand => _submitFeedbackCommand ?? (_submitFeedbackCommand = ValidatedCommand(
            async () => await SubmitFeedback(SelectedTarget, SelectedCategory),
            () =>
            {
                // ValidateFeedback leaves CurrentCommand to its caller, so it is set here first.
                CurrentCommand = SubmitFeedbackCommand;
                return ValidateFeedback();
            },
            () => !IsSubmittingFeedback));
    }
}
