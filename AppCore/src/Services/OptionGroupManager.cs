/*
 * Manages the selectable options of a menu item. It wraps raw option groups into bindable groups
 * and restores earlier choices from a basket or a per-view-model cache, or else applies defaults.
 * It then tracks selection changes from taps, nested option screens and quantity pickers.
 * Selection state lives on the option objects, while sub-options and custom-field values chosen on
 * nested screens are kept in two dictionaries keyed by parent option id and merged back by
 * GetSelectedOptions. SetOptionGroups fills OptionGroups, which the selection, lookup and
 * validation methods work over. Validation applies group rules and then field rules, reports the
 * first failure and publishes the count of satisfied required groups through property change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.ViewModels;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Vendor;
using Humanizer;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class OptionGroupManager : IOptionGroupManager, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved from the MvvmCross container when the instance is constructed. DeselectOption
        /// publishes through it, whereas ProcessSuboptionsSelection publishes through the view
        /// model's own messenger.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.Resolve<IMvxMessenger>();
        /// <summary>
        /// Static because the validation rule lists below are instance field initializers, and C#
        /// does not let an initializer reference instance members. The rule lambdas and the static
        /// message helpers read it for localized text.
        /// </summary>
        private static IMvxLanguageBinder _language = Mvx.Resolve<IMvxLanguageBinder>();

        // selected subOptions to be sent when adding sold
        private readonly IDictionary<long, IList<OptionSelectionItem>> _selectedSubOptionIds =
            new Dictionary<long, IList<OptionSelectionItem>>();

        // selected subCustomFields to be sent when validation
        private readonly IDictionary<long, IList<CustomFieldValue>> _selectedSubCustomFields =
            new Dictionary<long, IList<CustomFieldValue>>();

        public const int OptionGroupError = 101;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private IList<IMenuOptionGroup> _optionGroups;
        /// <summary>
        /// Replaced as a whole by SetOptionGroups; the private setter raises a change notification
        /// so bound views refresh.
        /// </summary>
        public IList<IMenuOptionGroup> OptionGroups
        {
            get => _optionGroups;
            private set
            {
                _optionGroups = value;
                RaisePropertyChanged("OptionGroups");
            }
        }

        /// <summary>
        /// Builds a new list on each read and is null until SetOptionGroups has run.
        /// ValidateOptions iterates it when only required groups are checked.
        /// </summary>
        public IList<IMenuOptionGroup> RequiredOptionGroups =>
            _optionGroups?.Where(optionGroup => optionGroup.IsRequired()).ToList();

        private int _validRequiredGroupsCount;

        /// <summary>
        /// Number of required groups that passed their rules in the last ValidateOptions run. Every
        /// run reassigns it, so it can drop as well as rise, and it is set to 0 when no groups are
        /// loaded.
        /// </summary>
        public int ValidRequiredGroupsCount
        {
            get => _validRequiredGroupsCount;
            private set
            {
                _validRequiredGroupsCount = value;
                RaisePropertyChanged("ValidRequiredGroupsCount");
            }
        }

        /// <summary>
        /// Group rules are checked in this order, and the first applicable rule that fails supplies
        /// the message. The first rule covers mandatory groups with at least one visible option and
        /// demands some selection. The min and max rules apply only when their bound is set:
        /// MinSelects 2 with one option selected fails, as does MaxSelects 1 with two selected, and
        /// both use getSelectionValidationMessage.
        /// </summary>
        private readonly IList<ValidationRule<IMenuOptionGroup>> _groupValidationRules =
            new List<ValidationRule<IMenuOptionGroup>>
            {
                new ValidationRule<IMenuOptionGroup>(
                    group => group.Mandatory && group.Options.Any(option => option.IsVisible),
                    group => group.Options.Any(option => option.IsSelected),
                    group => _language.GetText("OptionGroupManager_Validation_PleaseMakeSelectionFor", getGroupDescription(group))),

                new ValidationRule<IMenuOptionGroup>(
                    group => group.MinSelects != null,
                    group => (group.Options.Count(option => option.IsSelected) >= group.MinSelects),
                    getSelectionValidationMessage),

                new ValidationRule<IMenuOptionGroup>(
                    group => group.MaxSelects != null,
                    group => (group.Options.Count(option => option.IsSelected) <= group.MaxSelects),
                    getSelectionValidationMessage),
            };

        /// <summary>
        /// Field rules run only for fields of selected options. A required field fails when blank
        /// or whitespace. The length rule applies only to non-blank values with a positive
        /// MaxLength, which also keeps Trim off null. Length is measured after trimming, so with
        /// MaxLength 3 the value "  abc  " passes.
        /// </summary>
        private readonly IList<ValidationRule<BindableOptionCustomField>> _customFieldValidationRules =
            new List<ValidationRule<BindableOptionCustomField>>
            {
                new ValidationRule<BindableOptionCustomField>(
                    field => field.IsRequired,
                    field => !string.IsNullOrWhiteSpace(field.Value),
                    field => _language.GetText("OptionGroupManager_Validation_PleaseFillOut", field.Label)),

                new ValidationRule<BindableOptionCustomField>(
                    field => !string.IsNullOrWhiteSpace(field.Value) && field.MaxLength > 0,
                    field => field.Value.Trim().Length <= field.MaxLength,
                    field => _language.GetText("OptionGroupManager_Validation_EnterXCharacterOrLessForY", field.MaxLength, field.Label)),
            };

        /// <summary>
        /// Loads a fresh set of groups and restores their state, and the order matters. Groups are
        /// wrapped first, and basket choices are seeded into the state manager if it has none.
        /// Basket choices are then replayed when parentOptionId is 0 or matches a choice, and
        /// cached sub-selections for the parent are applied on top. Defaults are used only when
        /// neither a cache hit nor a basket replay occurred. Field listeners are wired last, then a
        /// required-only validation initialises ValidRequiredGroupsCount.
        /// </summary>
        public void SetOptionGroups(
            IList<OptionGroup> optionGroups, 
            OptionGroupViewModelBase viewModel, 
            IList<BasketChoice> selectedChoices = null,
            bool allowOptionSelection = true,
            long? parentOptionId = null)
        {
            OptionGroups = optionGroups
                .Select(group => new BindableOptionGroup(group, allowOptionSelection, selectedChoices, viewModel))
                .ToList<IMenuOptionGroup>();

            // Seeds the state manager only once; an existing BasketChoice list is kept, and the
            // stored list is a new list built from the one passed in.
            if (viewModel != null && viewModel.StateManager.BasketChoice == null && selectedChoices != null)
            {
                viewModel.StateManager.BasketChoice = selectedChoices.ToList();
            }
               
            // Choices passed in win over those already stored in the state manager.
            var currentSelectedChoices = selectedChoices ?? viewModel?.StateManager.BasketChoice;
            var shouldSelectDefaults = true;
            // A parentOptionId of 0 replays the whole basket; otherwise replay needs a basket
            // choice whose OptionId equals the parent id.
            if (currentSelectedChoices != null &&
                viewModel != null &&
                (parentOptionId == 0 || currentSelectedChoices.Any(choice => choice.OptionId == parentOptionId)))
            {
                ProcessBasketChoices(viewModel, parentOptionId, currentSelectedChoices);
                shouldSelectDefaults = false;
            }

            if (TryGetCachedSelections(viewModel, parentOptionId, out var cachedSelections))
            {
                SelectCachedSubOptions(viewModel, cachedSelections);
            }
            else if (shouldSelectDefaults)
            {
                SelectDefaultOptions(optionGroups, viewModel);
            }

            // Listen to any custom field changes and flip the corresponding option
            var optionsWithCustomFields = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => option.Fields != null && option.Fields.Any());
            foreach (var option in optionsWithCustomFields)
            {
                foreach (var field in option.Fields)
                {
                    // Capture loop-scope variables for closure
                    var modifiedField = field;
                    var modifiedOption = option;

                    // Typing a non-blank value into a field of an unselected option selects that
                    // option through the same toggle path as a tap, without required-group
                    // validation. For an option with non-inline children, that path opens the
                    // nested options view instead. Clearing a field never deselects the option.
                    modifiedField.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "Value" &&
                            !modifiedOption.IsSelected &&
                            !string.IsNullOrWhiteSpace(modifiedField.Value))
                        {
                            ToggleOption(modifiedOption, viewModel, false);
                        }
                    };
                }
            }

            // Required-only run, so ValidRequiredGroupsCount reflects the restored state before
            // any interaction; the returned result is not used here.
            ValidateOptions(true);
        }

        /// <summary>
        /// Replays basket choices onto the freshly wrapped groups. Top-level options matching a
        /// choice are selected with its quantity and deeper choices are gathered as their
        /// sub-options. Inline choices are pushed into their container options, and saved custom
        /// field values are written back into the matching bindable fields.
        /// </summary>
        private void ProcessBasketChoices(
            OptionGroupViewModelBase viewModel,
            long? parentOptionId, 
            IList<BasketChoice> basketChoices)
        {
            var selectedOptionPairs = OptionGroups
                .SelectMany(groups => groups.Options)
                .Join(
                    basketChoices,
                    option => option.Id,
                    basket => basket.OptionId,
                    (option, basket) => new { Option = option, BasketChoice = basket });

            // Sorting by Metric gives the order in which sub-choices follow their parent. The join
            // above was handed the list before this reassignment, so only the IndexOf, the
            // TakeWhile and the later joins see this order.
            basketChoices = basketChoices.OrderBy(c => c.Metric).ToList();

            foreach (var selectedOptionPair in selectedOptionPairs)
            {
                // When the cache holds an entry for the parent, the cached items are applied
                // instead of setting this option from its basket choice.
                if (TryGetCachedSelections(viewModel, parentOptionId, out var cachedSelections))
                {
                    SelectCachedSubOptions(viewModel, cachedSelections);
                }
                else
                {
                    selectedOptionPair.Option.IsSelected = true;
                    selectedOptionPair.Option.Quantity = selectedOptionPair.BasketChoice.Quantity;
                }

                // Sub-choices are the run of entries right after this choice whose Indent is
                // deeper than its own, and the run stops at the first entry at the same or
                // shallower depth. With indents 0, 1, 1, 0 in Metric order, the first choice gets
                // the two indent-1 entries as sub-options.
                var index = basketChoices.IndexOf(selectedOptionPair.BasketChoice);
                var subChoices = basketChoices
                    .Skip(index + 1)
                    .TakeWhile(subChoice => subChoice.Indent > selectedOptionPair.BasketChoice.Indent)
                    .ToList();
                if(subChoices.Any())
                {
                    // Recorded as the option's sub-options for GetSelectedOptions and handed to
                    // ProcessSuboptionsSelection. Because ParentOptionId equals this option's id,
                    // that method also caches them under it.
                    _selectedSubOptionIds[selectedOptionPair.Option.Id] = subChoices.Select(m => new OptionSelectionItem {Id = m.OptionId, Quantity = m.Quantity, Name = m.Name}).ToList();
                    var optionSelection = new OptionSelection
                    {
                        Options = _selectedSubOptionIds[selectedOptionPair.Option.Id],
                        ParentOptionId = selectedOptionPair.Option.Id
                    };
                    ProcessSuboptionsSelection(optionSelection, selectedOptionPair.Option, viewModel);
                }
            }

            // Pre-select any inline sub-options
            var selectedInlineSubOptions = OptionGroups
                .SelectMany(groups => groups.Options)
                .Where(option => option is IMenuOptionInline)
                .Select(container => container as IMenuOptionInline)
                .SelectMany(container => container.InlineOptions.Select(option => new { Container = container, Option = option }))
                .Join(
                    basketChoices,
                    container => container.Option.Id,
                    basket => basket.OptionId,
                    (container, basket) => new { Container = container.Container, Option = container.Option, BasketChoice = basket });

            // Each match is applied as a two-item list with the container id first and the inline
            // option second. SelectCachedSubOptions selects the container and then runs the inline
            // selection command for the slot holding the matching id.
            foreach (var selection in selectedInlineSubOptions)
            {
                var list = new List<OptionSelectionItem>
                {
                    new OptionSelectionItem {Id = selection.Container.Id},
                    new OptionSelectionItem {Id = selection.Option.Id, Name = selection.Option.Name, Quantity = selection.BasketChoice.Quantity}
                };
                SelectCachedSubOptions(viewModel, list);
            }

            //Custom Fields (Choice Details)
            var basketChoiceCustomFields = basketChoices
                .SelectMany(choice => choice.CustomFields ?? new List<BasketChoiceCustomField>());
            // Custom fields are matched by id to values saved on any basket choice and written
            // straight into the bindable fields; fields with no saved value keep what they had.
            var selectedCustomFields = GetCustomFields() // The custom fields we'll be populating
                    .Join(
                        basketChoiceCustomFields, // The custom fields with values
                        customField => customField.Id,
                        customFieldWithValue => customFieldWithValue.FieldId,
                        (customField, customFieldWithValue) => new { Field = customField, Value = customFieldWithValue.Value });
            foreach (var customField in selectedCustomFields)
            {
                customField.Field.Value = customField.Value;
            }
        }

        /// <summary>
        /// Succeeds only with a view model, an existing cache and a parent id present in that
        /// cache. When the check stops before the lookup, the out list stays empty; when the
        /// dictionary lookup misses, TryGetValue sets it to null.
        /// </summary>
        private bool TryGetCachedSelections(OptionGroupViewModelBase viewModel, long? parentOptionId, out List<OptionSelectionItem> cachedSelections)
        {
            cachedSelections = new List<OptionSelectionItem>();
            return viewModel != null
                   && viewModel.StateManager.OptionSelectionItemsCache != null
                   && parentOptionId.HasValue
                   && viewModel.StateManager.OptionSelectionItemsCache.TryGetValue(parentOptionId.Value, out cachedSelections);
        }

        /// <summary>
        /// Selects each loaded option whose id is among the given items, using the matching item's
        /// quantity. It also passes that option's own cached sub-selections along, so nested state
        /// is restored with it. Expects a view model whose OptionSelectionItemsCache is set, since
        /// the lookup dereferences both. SingleOrDefault throws if two items share an id.
        /// </summary>
        private void SelectCachedSubOptions(OptionGroupViewModelBase viewModel, List<OptionSelectionItem> optionSelectionItems)
        {
            var optionIds = optionSelectionItems.Select(i => i.Id).ToList();

            var parentOptions = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => optionIds.Contains(option.Id));
            foreach (var selectedOption in parentOptions)
            {
                var selectedOptionSelectionItem = optionSelectionItems?.SingleOrDefault(o => o.Id == selectedOption.Id);

                viewModel.StateManager.OptionSelectionItemsCache.TryGetValue(selectedOption.Id, out var cachedSelections);
                SelectOption(selectedOption, selectedOptionSelectionItem?.Quantity ?? 1, optionSelectionItems: cachedSelections, viewModel: viewModel);

                var inlineOption = selectedOption as IMenuOptionInline;
                if (inlineOption != null)
                {
                    // Select relevant inline option
                    if (optionIds.Contains(inlineOption.InlineFirstOption.Id))
                    {
                        inlineOption.InlineSelectionCommand.Execute(InlineOptionSelection.First);
                    }
                    else if (optionIds.Contains(inlineOption.InlineSecondOption.Id))
                    {
                        inlineOption.InlineSelectionCommand.Execute(InlineOptionSelection.Second);
                    }
                    else if (optionIds.Contains(inlineOption.InlineThirdOption.Id))
                    {
                        inlineOption.InlineSelectionCommand.Execute(InlineOptionSelection.Third);
                    }
                }
            }
        }

        /// <summary>
        /// Defaults are read from the raw groups, but only options that are inline or have no
        /// children get selected, since a default with nested children would need the nested
        /// options view. Selection here skips validation; SetOptionGroups validates afterwards.
        /// </summary>
        private void SelectDefaultOptions(IList<OptionGroup> optionGroups, OptionGroupViewModelBase viewModel)
        {
            var selectedOptionIds = optionGroups
                .SelectMany(group => group.Options)
                .Where(option => option.IsDefault)
                .Select(option => option.Id)
                .ToList();

            var currentOptions = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => selectedOptionIds.Contains(option.Id) && (option.NavigationStyle == NavigationStyle.Inline || !option.Children));

            foreach (var option in currentOptions)
            {
                SelectOption(option, viewModel: viewModel);
            }
        }

        /// <summary>
        /// Flattens every bindable field across all loaded options; used to restore basket values
        /// and to build the selection result.
        /// </summary>
        private IEnumerable<BindableOptionCustomField> GetCustomFields()
        {
            return OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => option.Fields != null && option.Fields.Any())
                .SelectMany(option => option.Fields);
        }

        /// <summary>
        /// Builds the outgoing result from the current selections plus custom field values. Field
        /// values are kept only when non-blank and owned by a selected option. Values gathered from
        /// nested screens in _selectedSubCustomFields are appended whatever their option.
        /// </summary>
        public OptionSelection GetSelectedOptions(long? parentOptionId = null)
        {
            var selectedOptions = GetCurrentOptionSelections();

            // Deferred query over the already materialised list, evaluated for each field by
            // Contains.
            var selectedOptionIds = selectedOptions.Select(option => option.Id);
            var customFieldValues = GetCustomFields()
                .Where(field => !string.IsNullOrWhiteSpace(field.Value) && selectedOptionIds.Contains(field.OptionId))
                .Select(field => new CustomFieldValue {OptionId = field.OptionId, Id = field.Id, Value = field.Value})
                .Union(_selectedSubCustomFields.SelectMany(pair => pair.Value ?? new List<CustomFieldValue>()))
                .ToList();

            return new OptionSelection { ParentOptionId = parentOptionId, Options = selectedOptions.ToList(), CustomFieldValues = customFieldValues };
        }

        /// <summary>
        /// Merges three sources in order: selected top-level options, sub-options recorded per
        /// parent, and the selections held by selected inline containers. Grouping by Id keeps the
        /// first item for each id, so a top-level entry wins over a sub-option with the same id.
        /// For example, option 7 selected with quantity 2 and also listed as a sub-option with
        /// quantity 1 comes out once, with quantity 2.
        /// </summary>
        private IList<OptionSelectionItem> GetCurrentOptionSelections()
        {
            var selectedInlineOptions = (OptionGroups ?? new List<IMenuOptionGroup>())
                .SelectMany(group => group.Options)
                .Where(option => option is IMenuOptionInline && option.IsSelected)
                .SelectMany(option => (option as IMenuOptionInline).SelectedOptions.Options);
            return ((OptionGroups ?? new List<IMenuOptionGroup>())
                    .SelectMany(group => group.Options)
                    .Where(option => option.IsSelected)
                    .Select(option => new OptionSelectionItem
                    {
                        Id = option.Id,
                        Quantity = option.Quantity,
                        Name = option.Name
                    })
                    .Union(_selectedSubOptionIds.Values.Where(suboptions => suboptions != null).SelectMany(suboptions => suboptions))
                    .Union(selectedInlineOptions))
                .GroupBy(k => k.Id, (k, v) => v.First()).ToList();
        }

        /// <summary>
        /// Checks required groups only, or all groups, and reports the first failing group's
        /// message. The loop keeps going after a failure so the required-group count stays
        /// complete. When every group passes, custom fields of selected options are validated too.
        /// With no groups loaded, the count is reset to 0 and success is returned.
        /// </summary>
        public CommandValidationResult ValidateOptions(bool requiredOnly = false)
        {
            var validRequiredGroupsCount = 0;

            if (OptionGroups == null)
            {
                ValidRequiredGroupsCount = validRequiredGroupsCount;
                return CommandValidationResult.Success();
            }

            var groupsToValidate = requiredOnly ? RequiredOptionGroups : OptionGroups;

            CommandValidationResult validationResult = null;
            foreach (var optionGroup in groupsToValidate)
            {
                var groupValidationResult = ValidateGroup(optionGroup);
                // With requiredOnly every iterated group is required; otherwise only required
                // groups add to the count, and optional groups that pass are ignored.
                if (groupValidationResult.IsValid && (requiredOnly || optionGroup.IsRequired()))
                {
                    validRequiredGroupsCount++;
                }
                else if(!groupValidationResult.IsValid && validationResult == null)
                {
                    // record validation failure 
                    validationResult = groupValidationResult;
                }
            }

            ValidRequiredGroupsCount = validRequiredGroupsCount;

            // validation below applies to selected options only
            return validationResult ?? ValidateCustomFields(groupsToValidate);
        }

        /// <summary>
        /// Returns a failure carrying the message of the first applicable rule that fails, or
        /// success when none fails.
        /// </summary>
        private CommandValidationResult ValidateGroup(IMenuOptionGroup optionGroup)
        {
            // The && means IsValid runs only for rules that apply, which the MinSelects and
            // MaxSelects rules rely on when the group sets no such bound.
            var groupValidationRule = _groupValidationRules
                .Where(rule => rule.AppliesTo(optionGroup) && !rule.IsValid(optionGroup))
                .FirstOrDefault();

            return groupValidationRule != null
                   ? CommandValidationResult.Failure(groupValidationRule.GenerateMessage(optionGroup))
                   : CommandValidationResult.Success();
        }

        /// <summary>
        /// Collects the ids of everything currently selected, including sub-option and inline
        /// selections, checks the fields those options own against the field rules, and returns on
        /// the first field that fails.
        /// </summary>
        private CommandValidationResult ValidateCustomFields(IList<IMenuOptionGroup> optionGroups)
        {
            // Perform custom field validation only on selected options (optimization)
            var selectedOptionIds = GetCurrentOptionSelections().Select(option => option.Id).ToList();

            var customFields = OptionGroups
                .SelectMany(group => group.Options)
                .SelectMany(option => option.Fields ?? new List<BindableOptionCustomField>())
                .Where(field => selectedOptionIds.Contains(field.OptionId));

            foreach (var field in customFields)
            {
                var fieldValidationRule = _customFieldValidationRules
                    .Where(rule => rule.AppliesTo(field) && !rule.IsValid(field))
                    .FirstOrDefault();
                if (fieldValidationRule != null)
                {
                    return CommandValidationResult.Failure(fieldValidationRule.GenerateMessage(field));
                }
            }

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Opens the quantity picker for groups that support choice quantities. When it returns a
        /// selection, the group is rewritten to match: options in the result are selected with
        /// their quantities and the rest are deselected, both with required-group validation. An
        /// option with children that appears in the result gets every other returned item stored as
        /// its sub-options. A null result leaves the group unchanged.
        /// </summary>
        public void ToggleOptionGroup(IMenuOptionGroup optionGroup, OptionGroupViewModelBase viewModel)
        {
            if (!optionGroup.SupportsChoiceQuantities) return;

            viewModel.ShowSubViewModel<SelectableOptionsViewModel, OptionSelection>(
                new SelectableOptionsViewModel.NavigationParameters(optionGroup.Id, viewModel.VendorId),
                (result) =>
                {
                    if (result == null) return;

                    // Looked up again by id in the current groups so the update lands on the
                    // loaded instance; First throws if no loaded group has that id.
                    var specificOptionGroup = OptionGroups.First(og => og.Id == optionGroup.Id);
                    // ToDictionary throws if the result lists the same id twice.
                    var resultOptionSelectionItemsById = result.Options.ToDictionary(o => o.Id);
                    foreach (var option in specificOptionGroup.Options)
                    {
                        if (resultOptionSelectionItemsById.TryGetValue(option.Id, out var optionSelectionItem))
                        {
                            SelectOption(option, optionSelectionItem.Quantity, true , viewModel: viewModel);

                            if (option.Children)
                            {
                                var suboptions = result.Options.Where(opt => opt.Id != option.Id).ToList();
                                _selectedSubOptionIds[option.Id] = suboptions;
                            }
                        }
                        else
                        {
                            DeselectOption(option, viewModel, true);
                        }
                    }
                }, new Dictionary<string, string>() { { "__START_MODAL_STACK__", "" } });
        }

        public void ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            ToggleOption(option, viewModel, true);
        }

        /// <summary>
        /// Selected options are deselected. Unselected options with non-inline children open the
        /// nested options view and are selected only once that view returns; all others are
        /// selected with quantity 1.
        /// </summary>
        private void ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel, bool validateIfRequired)
        {
            if (option.IsSelected)
            {
                DeselectOption(option, viewModel, validateIfRequired);
            }
            else
            {
                if (option.Children && !(option is IMenuOptionInline))
                {
                    ShowNestedOptionsView(option, viewModel);
                }
                else
                {
                    SelectOption(option, 1, validateIfRequired, viewModel: viewModel);
                }
            }
        }

        /// <summary>
        /// Reopens the nested view for an editable, non-inline option; other options are ignored.
        /// </summary>
        public void EditOption(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (!option.IsEditable || option is IMenuOptionInline)
            {
                return;
            }

            ShowNestedOptionsView(option, viewModel);
        }

        /// <summary>
        /// Passes the option and the product context from the view model to the nested screen; its
        /// result comes back through ProcessNestedOptionsViewModelResult.
        /// </summary>
        private void ShowNestedOptionsView(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            viewModel.ShowSubViewModel<NestedOptionsViewModel, OptionSelection>(
                new NestedOptionsViewModel.NavigationParameters(
                    option.Id,
                    viewModel.VendorId,
                    option.DisplayGroupOptionName,
                    viewModel.ProductId,
                    viewModel.ProductQuantity,
                    viewModel.ProductSpecialInstructions,
                    viewModel.ProductRecipientName,
                    viewModel.BasketProductId),
                (result) => ProcessNestedOptionsViewModelResult(result, option, viewModel),
                new Dictionary<string, string>() { { "__START_MODAL_STACK__", ""} });
        }

        /// <summary>
        /// NestedOptionsLoaded is set even when the nested screen returns null. A non-null result
        /// records sub-options and custom field values under the option, updates the option and
        /// cache, and selects the option with validation. The option's entry is then removed from
        /// the manager cache, and an auto-continue group moves on. ContinueCommand is tried first
        /// when any remaining cache item is not auto-continue; AutoContinueCommand is used
        /// otherwise, or when ContinueCommand cannot run.
        /// </summary>
        private void ProcessNestedOptionsViewModelResult(OptionSelection result, IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (viewModel is ProductViewModelBase productViewModelBase)
            {
                productViewModelBase.NestedOptionsLoaded = true;
            }

            if (result == null)
            {
                return;
            }

            _selectedSubOptionIds[option.Id] = result.Options;
            _selectedSubCustomFields[option.Id] = result.CustomFieldValues;
            ProcessSuboptionsSelection(result, option, viewModel);
            SelectOption(option, 1, true, viewModel: viewModel);
            var optionGroup = GetOptionGroup(option);

            var ogmCache = viewModel.StateManager.OptionGroupManagerCache;
            RemoveCurrentOgmFromCache(ogmCache, option.Id);

            if (optionGroup == null || !optionGroup.AutoContinue)
            {
                return;
            }

            // Null when the manager cache is missing, which the == true test below treats as
            // false.
            var nonAutoContinueAttempted = ogmCache
                ?.Any(items => !items.Value.AutoContinue);

            if (nonAutoContinueAttempted == true)
            {
                if (viewModel.ContinueCommand.CanExecute(null))
                {
                    viewModel.ContinueCommand?.Execute(null);
                    return;
                }
            }

            if (viewModel.AutoContinueCommand != null && viewModel.AutoContinueCommand.CanExecute(null))
            {
                viewModel.AutoContinueCommand.Execute(null);
            }
        }

        /// <summary>
        /// Applies a returned nested selection the same way as a nested screen result, but without
        /// the loaded flag, cache removal or continuation step.
        /// </summary>
        public void ProcessAutoContinueOptions(OptionSelection result,IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (result == null)
            {
                return;
            }

            _selectedSubOptionIds[option.Id] = result.Options;
            _selectedSubCustomFields[option.Id] = result.CustomFieldValues;
            ProcessSuboptionsSelection(result, option, viewModel);
            SelectOption(option, 1, true, viewModel: viewModel);
        }

        /// <summary>
        /// Tolerates both a missing cache and a missing key.
        /// </summary>
        private void RemoveCurrentOgmFromCache(IDictionary<long, OptionGroupManagerCacheItem> ogmCache, long optionId)
        {
            if (ogmCache == null)
            {
                return;
            }

            if (ogmCache.TryGetValue(optionId, out var _))
            {
                ogmCache.Remove(optionId);
            }
        }

        /// <summary>
        /// Does nothing without a view model, so the option's SelectedSubOptions stays as it was.
        /// Otherwise it stores the items on the option and publishes a change message when there
        /// are any. It also creates the state manager's cache on first use and caches a copy of the
        /// items under the parent id when the selection belongs to this option.
        /// </summary>
        private void ProcessSuboptionsSelection(OptionSelection optionSelection, IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            option.SelectedSubOptions = optionSelection.Options;

            // Inform vendor viewmodel of any sub-option changes
            if (!option.SelectedSubOptions.IsNullOrEmpty())
            {
                viewModel.Messenger.Publish(new SelectedSubOptionsChangedMessage(this, option));
            }

            if (viewModel.StateManager.OptionSelectionItemsCache == null)
            {
                viewModel.StateManager.OptionSelectionItemsCache = new Dictionary<long, List<OptionSelectionItem>>();
            }

            if (optionSelection.ParentOptionId != null && option.Id == optionSelection.ParentOptionId)
            {
                viewModel.StateManager.OptionSelectionItemsCache[optionSelection.ParentOptionId.Value] = optionSelection.Options.ToList();
            }
        }

        /// <summary>
        /// Only records the nested selection; unlike the nested-result path it neither selects the
        /// parent option nor touches the cache.
        /// </summary>
        public void ToggleSubOption(IMenuOption parentOption, OptionSelection result)
        {
            _selectedSubOptionIds[parentOption.Id] = result.Options;
            _selectedSubCustomFields[parentOption.Id] = result.CustomFieldValues;
        }

        /// <summary>
        /// In groups that are mandatory or allow at most one selection, every other option is
        /// deselected first, without validation. Given items are set on the option and copied into
        /// new OptionSelectionItem objects for _selectedSubOptionIds. Validation runs only when
        /// requested and the group is required, which refreshes ValidRequiredGroupsCount.
        /// </summary>
        private void SelectOption(IMenuOption option, int quantity = 1, bool validateIfRequired = false, List<OptionSelectionItem> optionSelectionItems = null, OptionGroupViewModelBase viewModel = null)
        {
            var optionGroup = GetOptionGroup(option);
            if (optionGroup != null && (optionGroup.Mandatory || optionGroup.MaxSelects == 1))
            {
                // Deselect other options if the group is mandatory or max selection is 1 (i.e., behave like a radio button list)
                foreach (var groupOption in optionGroup.Options.Where(groupOption => groupOption != option))
                {
                    DeselectOption(groupOption, viewModel);
                }
            }

            option.IsSelected = true;
            option.Quantity = quantity;

            if (optionSelectionItems != null)
            {
                option.SelectedSubOptions = optionSelectionItems;

                _selectedSubOptionIds[option.Id] =
                    optionSelectionItems.Select(m => new OptionSelectionItem {Id = m.Id, Quantity = m.Quantity, Name = m.Name}).ToList();
            }

            if (validateIfRequired && optionGroup != null && optionGroup.IsRequired())
            {
                ValidateOptions(true);
            }
        }

        /// <summary>
        /// No-op for an unselected option. Otherwise its recorded sub-options and custom fields are
        /// dropped and its quantity reset to 0. If it had sub-options, they are cleared, its cache
        /// entry is removed and a change message is published through the injected messenger.
        /// </summary>
        private void DeselectOption(IMenuOption option, OptionGroupViewModelBase viewModel, bool validateIfRequired = false)
        {
            if (!option.IsSelected)
            {
                return;
            }

            _selectedSubOptionIds.Remove(option.Id);
            _selectedSubCustomFields.Remove(option.Id);
            option.IsSelected = false;
            option.Quantity = 0;

            // Inform vendor viewmodel of any suboption changes
            if (!option.SelectedSubOptions.IsNullOrEmpty())
            {
                option.SelectedSubOptions = null;
                viewModel?.StateManager?.OptionSelectionItemsCache?.Remove(option.Id);
                _messenger.Publish(new SelectedSubOptionsChangedMessage(this, option));
            }

            var optionGroup = GetOptionGroup(option);
            if (validateIfRequired && optionGroup != null && optionGroup.IsRequired())
            {
                ValidateOptions(true);
            }
        }

        /// <summary>
        /// Null when no groups are loaded or no group contains the option; SingleOrDefault throws
        /// if more than one group contains it.
        /// </summary>
        private IMenuOptionGroup GetOptionGroup(IMenuOption option)
        {
            return OptionGroups?.SingleOrDefault(group => group.Options.Contains(option));
        }

        /// <summary>
        /// Trailing colons are removed for use inside messages, so "Size:" becomes "Size" and a
        /// null description becomes an empty string.
        /// </summary>
        private static string getGroupDescription(IMenuOptionGroup group)
        {
            return (group.Description ?? "").TrimEnd(':');
        }

        /// <summary>
        /// Picks the message for the min and max rules. Equal bounds give an exact-count text, so
        /// min 2 and max 2 read as selecting 2 options, while unequal bounds give a range. A single
        /// bound gives an at-least or at-most text. Returns null with no bounds, a case the rules
        /// never reach because they apply only when a bound is set.
        /// </summary>
        private static string getSelectionValidationMessage(IMenuOptionGroup group)
        {
            Func<int, string> pluralizedOptionDescription = (count) =>
            {
                var optionSingular = _language.GetText("OptionGroupManager_Option"); //"option"
                // Humanizer pluralizes the localized word, with the flag telling it the input is
                // already singular; a count of 1 keeps the singular.
                return count == 1 ? optionSingular : optionSingular.Pluralize(true);
            };

            // "How would you like your asparagus?"
            var groupDescription = getGroupDescription(group);

            if (group.MinSelects != null && group.MaxSelects != null)
            {
                // Select between 1 and 1 options for How would you like your asparagus?
                return group.MinSelects == group.MaxSelects 
                    ? _language.GetText("OptionGroupManager_Validation_SelectXYForZ", group.MinSelects, pluralizedOptionDescription(group.MinSelects.Value), groupDescription)
                    : _language.GetText("OptionGroupManager_Validation_SelectBetweenXAndYForZ", group.MinSelects, group.MaxSelects, groupDescription);
            }

            // Select at least 1 option(s) for How would you like your asparagus?
            if (group.MinSelects != null)
            {
                return _language.GetText("OptionGroupManager_Validation_SelectAtLeastXYForZ", group.MinSelects, pluralizedOptionDescription(group.MinSelects.Value), groupDescription);
            }
            
            // Select at most 1 option(s) for How would you like your asparagus?
            if (group.MaxSelects != null)
            {
                return _language.GetText("OptionGroupManager_Validation_SelectAtMostXYForZ", group.MaxSelects, pluralizedOptionDescription(group.MaxSelects.Value), groupDescription);
            }
            return null;
        }

        private void RaisePropertyChanged(string name) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Turns externally supplied options into groups, one per lookup key, using the key as the
        /// group description and keeping the lookup's option order. The groups are built with no
        /// basket choices and no view model, and are returned without being stored in OptionGroups.
        /// </summary>
        public IList<IMenuOptionGroup> BuildOptionGroups(ILookup<string, IMenuOption> options)
        {
            var optionGroups = new List<IMenuOptionGroup>();

            // lookup returns an iterator, not an IDictionary
            foreach (var item in options)
            {
                var group = new BindableOptionGroup(new OptionGroup{Description = item.Key}, true, null, null);
                group.Options = new List<IMenuOption>();

                foreach (var option in item) {
                    group.Options.Add(option);
                }

                optionGroups.Add(group);
            }

            return optionGroups;
        }

        /// <summary>
        /// Pairs a gate, a check and a message builder; both validators call IsValid only after
        /// AppliesTo has passed. The properties are set only by the constructor.
        /// </summary>
        private class ValidationRule<T>
        {
            public Predicate<T> AppliesTo { get; private set; }
            public Predicate<T> IsValid { get; private set; }
            public Func<T, string> GenerateMessage { get; private set; }

            public ValidationRule(
                Predicate<T> appliesTo,
                Predicate<T> isValid,
                Func<T, string> generateMessage)
            {
                AppliesTo = appliesTo;
                IsValid = isValid;
                GenerateMessage = generateMessage;
            }
        }
    }
}
