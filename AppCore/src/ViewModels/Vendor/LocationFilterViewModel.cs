/*
 * Lets the user choose which filter options apply, then returns the whole option list with each
 * option's selection flag to the caller. The caller's options travel through navigation as two
 * strings built by NavigationParameters, one joining every option name and one joining only the
 * selected names. Init splits both strings and turns each sorted name into a FilterOption that is
 * marked selected when its name is in the selected list. The toggle command flips one option, the
 * reset command selects every option, and the continue command returns the current list.
 */
using System.Linq;
using AppCore.ViewModels.Adapters;
using AppCore.Constants;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System.Collections.Generic;
using AppCore.ViewModels.Checkout;
using AppCore.Data.Entities;
using System.Windows.Input;

namespace AppCore.ViewModels.Vendor
{
    public class LocationFilterViewModel : ViewModelBase, IReturn<IReadOnlyCollection<FilterOption>>
    {
        private IReadOnlyCollection<FilterOption> _filterOptions;
        /// <summary>
        /// NavigationParameters joins with this separator and Init splits on it, so both sides must
        /// use the same value.
        /// </summary>
        private const string OPTION_DIVIDER = "|";

        public LocationFilterViewModel(IMvxMessenger messenger, 
                                    IBasketService basketService,
                                    IAppConfiguration configuration,
                                    IUserService userService,
                                    ILogger logger,
                                    IAnalyticsDispatcher analyticsEngine) : base (messenger, 
                                                                                basketService,
                                                                                configuration,
                                                                                userService,
                                                                                logger,
                                                                                analyticsEngine)
        {
        }

        public void Init(NavigationParameters parameters)
        {
            InitSubViewModel(parameters);

            // Parsing example: " Pizza | |Sushi" becomes ["Pizza", "Sushi"] after trimming and
            // dropping blanks. An empty string splits to a single "" that is filtered out, giving
            // no selected names. Names are later matched with List.Contains, so they must match
            // exactly, including case.
            var selectedFilters = parameters.SelectedOptions
                                .Split(OPTION_DIVIDER.ToCharArray())
                                .Select(filterName => filterName.Trim())
                                .Where(filterName => !string.IsNullOrEmpty(filterName))
                                .ToList();

            // Options are sorted by name with the default string comparison, and duplicate names
            // are kept. Example: FilterOptions "Sushi|Pizza" with SelectedOptions "Pizza" yields
            // [Pizza (selected), Sushi (not selected)].
            FilterOptions = parameters.FilterOptions
                                .Split(OPTION_DIVIDER.ToCharArray())
                                .Select(filterName => filterName.Trim())
                                .Where(filterName => !string.IsNullOrEmpty(filterName))
                                .ToList()
                                .OrderBy(filterName => filterName)
                                .Select((filterName) => new FilterOption(filterName, selectedFilters.Contains(filterName)))
                                .ToList();

            InitResultSuccess();
        }

        public IReadOnlyCollection<FilterOption> FilterOptions
        {
            get => _filterOptions;
            set
            {
                _filterOptions = value;
                RaisePropertyChanged(() => FilterOptions);
            }
        }

        public ICommand ToggleOptionCommand
        {
            // A new command is built on every read. It changes the option object in place and
            // raises no FilterOptions change, unlike the reset command.
            get => new MvxCommand<FilterOption>(option => 
                {
                    option.ToggleSelected();
                });
        }

        public ICommand ContinueCommand
        {
            // Returns the same collection whose items were toggled in place, so the caller
            // receives the current selection flags.
            get => new MvxCommand( () => ReturnResult(_filterOptions) );
        }

        public ICommand ResetFilterCommand
        {
            get => new MvxCommand(() =>
            {
                // Reset means every option becomes selected, not cleared. Because the collection
                // reference does not change, FilterOptions is raised explicitly so bindings
                // refresh.
                foreach (var filterOption in FilterOptions)
                {
                    filterOption.IsSelected = true;
                }
                RaisePropertyChanged(() => FilterOptions);
                AccessibilityManager.Announcement(Language.GetText("LocationFilter_FullResetText"), 100);
            });
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public NavigationParameters() { }
            /// <summary>
            /// The order of filterOptions does not matter, because Init sorts the names again.
            /// </summary>
            public NavigationParameters(IEnumerable<FilterOption> filterOptions)
            {
                FilterOptions = string.Join(OPTION_DIVIDER, filterOptions.Select((option) => option.Name));
                SelectedOptions = string.Join(OPTION_DIVIDER, filterOptions.Where((option) => option.IsSelected).Select((option) => option.Name));
            }

            public string FilterOptions { get; set; }
            public string SelectedOptions { get; set; }
        }
    }
}
