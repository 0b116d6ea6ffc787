/*
 * Manages a menu item's option groups and raises property-change notifications. SetOptionGroups
 * loads the groups, optionally preloading choices from an edited basket item. Toggle and edit
 * calls then change selections on behalf of a view model, GetSelectedOptions reads them back, and
 * ValidateOptions checks them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;

namespace AppCore.Services
{
    public interface IOptionGroupManager : INotifyPropertyChanged
    {   
        IList<IMenuOptionGroup> OptionGroups { get; }
        IList<IMenuOptionGroup> RequiredOptionGroups { get; }
        int ValidRequiredGroupsCount { get; }

        void ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel);
        void EditOption(IMenuOption option, OptionGroupViewModelBase viewModel);
        void ToggleSubOption(IMenuOption parentOption, OptionSelection result);

        /// <summary>
        /// Selected choices preload existing selections when a basket item is edited.
        /// allowOptionSelection and parentOptionId apply to nested option groups.
        /// </summary>
        void SetOptionGroups(IList<OptionGroup> optionGroups, OptionGroupViewModelBase viewModel, IList<BasketChoice> selectedChoices = null, bool allowOptionSelection = true, long? parentOptionId = null);
        OptionSelection GetSelectedOptions(long? parentOptionId = null);

        /// <summary>
        /// requiredOnly defaults to false, so a bare call validates every group rather than only
        /// the required ones.
        /// </summary>
        CommandValidationResult ValidateOptions(bool requiredOnly = false);
        void ToggleOptionGroup(IMenuOptionGroup optionGroup, OptionGroupViewModelBase viewModel);
        /// <summary>
        /// Builds groups from options grouped by a string key in an ILookup.
        /// </summary>
        IList<IMenuOptionGroup> BuildOptionGroups(ILookup<string, IMenuOption> options);
        void ProcessAutoContinueOptions(OptionSelection result, IMenuOption option, OptionGroupViewModelBase viewModel);
    }
}
