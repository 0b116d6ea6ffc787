/*
 * Lets the user pick options from one option group of a vendor's product and returns the picks as
 * an OptionSelection to the view model that opened it. Init loads the group and the vendor data
 * concurrently, rejects groups that do not support choice quantities, and groups the visible
 * options by display name. ContinueCommand runs Validate first. It then either returns the
 * selection directly or passes the picked option ids to QuantifiableOptionsViewModel and forwards
 * that screen's result. CancelCommand returns null.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.Vendor
{
    public class SelectableOptionsViewModel : OptionGroupViewModelBase, IReturn<OptionSelection>
    {
        public class NavigationParameters : SubViewModelParametersBase
        {
            public long OptionId { get; set; }

            public long VendorId { get; set; }
            
            public NavigationParameters()
            {
            }
            
            public NavigationParameters(long optionId, long vendorId)
            {
                OptionId = optionId;
                VendorId = vendorId;
            }
        }
        
        private readonly ISearchService _searchService;

        private readonly IOptionGroupManager _optionGroupManager;
        
        private OptionGroup _optionGroup;
        
        private ICommand _continueCommand;

        public SelectableOptionsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService, 
            ISearchService searchService, 
            IAppConfiguration configuration,
            IUserService userService,
            IOptionGroupManager optionGroupManager,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine
            ) : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, optionGroupManager)
        {
            _searchService = searchService;
            _optionGroupManager = optionGroupManager;
        }

        /// <summary>
        /// This reads _optionGroup, which stays null until Init finishes, so reading it earlier
        /// throws.
        /// </summary>
        public string Description => _optionGroup.Description;

        public ILookup<string, IMenuOption> Options { get; private set; }

        public IList<IMenuOptionGroup> SelectableOptionGroups { get; private set; }

        public override ICommand ContinueCommand
        {
            // The command is created once and cached, so Validate assigns this same instance to
            // CurrentCommand.
            get => _continueCommand ?? (_continueCommand = ValidatedCommand(() =>
            {
                var result = GetSelectedOptions();

                // When min and max aggregate quantity are equal, e.g. both 3, and exactly one
                // option is picked, that option gets quantity 3 and no further screen is shown.
                if (result.Options.Count == 1 && _optionGroup.MaxAggregateQuantity != null && _optionGroup.MaxAggregateQuantity == _optionGroup.MinAggregateQuantity)
                {
                    // This is a "selectable option and required" option that doesn't require any futher input.
                    result.Options[0].Quantity = _optionGroup.MaxAggregateQuantity.Value;
                    ReturnResult(result);
                    PublishCommandFinishedMessage(NoError);    
                }
                else if (result.Options.Count == 0 && _optionGroup.MinSelects == 0)
                {
                    // Non-required option with no selects and no additional info needed
                    ReturnResult(result);
                    PublishCommandFinishedMessage(NoError);    
                }
                else
                {
                    // Every other case, including a single pick with differing min and max, goes
                    // to the quantity screen with the picked ids. A null result returns nothing,
                    // but the finished message is still published.
                    ShowSubViewModel<QuantifiableOptionsViewModel, OptionSelection>(new QuantifiableOptionsViewModel.NavigationParameters(_optionGroup.Id, VendorId, 
                            result.Options.Select(o => o.Id)), quantifiedResult =>
                        {
                            if (quantifiedResult != null)
                                ReturnResult(quantifiedResult);
                            
                            PublishCommandFinishedMessage(NoError);
                        });
                }

            }, Validate));
        }

        public override ICommand CancelCommand
        {
            get => new MvxCommand(() => ReturnResult(null));
        }

        private CommandValidationResult Validate()
        {
            // This is set before any check, so ContinueCommand is the current command even when
            // validation fails.
            CurrentCommand = ContinueCommand;

            var selectedOptions = GetSelectedOptions();

            // This check fails when even the maximum per choice cannot reach the minimum total.
            // With MaxChoiceQuantity 2 and MinAggregateQuantity 5, two picks give 4 < 5 and fail,
            // while three picks give 6 and pass. If MinAggregateQuantity is null, the lifted
            // comparison is false and the check passes.
            if (_optionGroup.MaxChoiceQuantity != null &&
                selectedOptions.Options.Count * _optionGroup.MaxChoiceQuantity < _optionGroup.MinAggregateQuantity)
            {
                return CommandValidationLocalizedFailure("SelectableOptions_Validation_SelectMoreOptions");
            }
            
            return ValidateSelections();
        }

        public async Task Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);

            await SafeOperation(Task.Run(async () =>
            {
                CurrentCommand = null;

                // The option group request starts before VendorId is set and runs alongside
                // Initialize. WhenAll waits for both, so reading Result below does not block.
                var vendorOptionsTask = _searchService.GetOptionGroup(parameters.OptionId, CurrentBasket?.Id);

                VendorId = parameters.VendorId;

                await Task.WhenAll(Initialize(parameters.VendorId), vendorOptionsTask);

                _optionGroup = vendorOptionsTask.Result;

                // This exception goes to SafeOperation, which was given InitResultError as its
                // error handler.
                if (!_optionGroup.SupportsChoiceQuantities)
                    throw new Exception("Attempted to load SelectableOptionsViewModel but Option Group does not support choice quantities. VendorProductOptionGroupId: " + parameters.OptionId);

                // OptionGroups.Single() below relies on this list holding exactly this one group.
                SetOptionGroups(new List<OptionGroup>(new[] { _optionGroup }));

                // Hidden options are dropped before grouping by DisplayGroupName, and that
                // grouping feeds BuildOptionGroups.
                Options = OptionGroups.Single().Options.Where(o => o.IsVisible).GroupWithEmptyKeysFirst(o => o.DisplayGroupName);

                SelectableOptionGroups = _optionGroupManager.BuildOptionGroups(Options);
            }), null, false, InitResultError, InitResultSuccess);
        }
    }
}
