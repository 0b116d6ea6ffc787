using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// Base of the screens that pick options for a product: the product screens, nested options
    /// and selectable options. The option groups and what is picked in them are kept by the
    /// screen's own option group manager; this class hands the screen's calls to it. The product
    /// values are carried along so a nested screen can add the product to the basket itself.
    /// </summary>
    public abstract class OptionGroupViewModelBase : ViewModelBase
    {
        private IList<MenuItemLabelDisclaimer> _disclaimers;

        protected OptionGroupViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IOptionGroupManager optionGroupManager)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            OptionGroupManager = optionGroupManager;
        }

        /// <summary>
        /// Inline choices built for this screen's option groups toggle their options through it.
        /// </summary>
        internal IOptionGroupManager OptionGroupManager { get; }

        public long VendorId { get; set; }

        public long ProductId { get; set; }

        public int ProductQuantity { get; set; }

        public string ProductSpecialInstructions { get; set; }

        public string ProductRecipientName { get; set; }

        /// <summary>
        /// Zero for a product that is not in the basket yet.
        /// </summary>
        public long BasketProductId { get; set; }

        /// <summary>
        /// The option whose nested options this screen shows; null on a screen for the product
        /// itself.
        /// </summary>
        public long? ParentOptionId { get; set; }

        public IList<IMenuOptionGroup> OptionGroups => OptionGroupManager.OptionGroups;

        public IList<MenuItemLabelDisclaimer> Disclaimers
        {
            get => _disclaimers;
            set
            {
                _disclaimers = value;
                RaisePropertyChanged(() => Disclaimers);
            }
        }

        public abstract ICommand ContinueCommand { get; }

        /// <summary>
        /// Screens without a way to finish on their own leave this null.
        /// </summary>
        public virtual ICommand AutoContinueCommand => null;

        public ICommand ToggleOptionCommand => new MvxCommand<IMenuOption>(option =>
        {
            CacheOptionGroupManager(option);
            OptionGroupManager.ToggleOption(option, this);
        });

        public ICommand EditOptionCommand => new MvxCommand<IMenuOption>(option =>
        {
            CacheOptionGroupManager(option);
            OptionGroupManager.EditOption(option, this);
        });

        public ICommand ToggleOptionGroupCommand => new MvxCommand<IMenuOptionGroup>(optionGroup => OptionGroupManager.ToggleOptionGroup(optionGroup, this));

        protected Task Initialize(long vendorId)
        {
            VendorId = vendorId;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The product screen passes parent option 0 to the manager, which is what lets it apply
        /// the basket choices of a product being edited.
        /// </summary>
        protected void SetOptionGroups(IList<OptionGroup> optionGroups, IList<BasketChoice> selectedChoices = null, bool allowOptionSelection = true)
        {
            OptionGroupManager.SetOptionGroups(optionGroups, this, selectedChoices, allowOptionSelection, ParentOptionId ?? 0);
            RaisePropertyChanged(() => OptionGroups);
        }

        protected OptionSelection GetSelectedOptions()
        {
            return OptionGroupManager.GetSelectedOptions(ParentOptionId);
        }

        /// <summary>
        /// Inline choices are listed under made-up negative ids; only real options go to the
        /// basket.
        /// </summary>
        protected OptionSelection GetBasketReadySelectedOptions()
        {
            var selection = GetSelectedOptions();
            selection.Options = selection.Options.Where(option => option.Id >= 0).ToList();
            return selection;
        }

        protected CommandValidationResult ValidateSelections()
        {
            return OptionGroupManager.ValidateOptions();
        }

        protected void ToggleSubOption(IMenuOption parentOption, OptionSelection result)
        {
            OptionGroupManager.ToggleSubOption(parentOption, result);
        }

        /// <summary>
        /// Hands this screen's selection to the screens below it, from the nearest up to the
        /// product screen, as if each nested screen had returned. Returns the product's whole
        /// selection.
        /// </summary>
        protected OptionSelection ProcessAutoContinue(long? parentOptionId)
        {
            var selection = OptionGroupManager.GetSelectedOptions(parentOptionId);
            var cache = StateManager.OptionGroupManagerCache;
            while (parentOptionId.HasValue && cache != null && cache.TryGetValue(parentOptionId.Value, out var parent))
            {
                parent.OptionGroupManager.ProcessAutoContinueOptions(selection, parent.SelectedOption, this);
                parentOptionId = (parent as OptionGroupManagerCacheEntry)?.ParentOptionId;
                selection = parent.OptionGroupManager.GetSelectedOptions(parentOptionId);
            }

            return selection;
        }

        /// <summary>
        /// Before an option with nested options is toggled or edited, which may open the nested
        /// screen, this screen's manager is cached under the option's id. The manager drops the
        /// entry when the nested screen returns a selection.
        /// </summary>
        private void CacheOptionGroupManager(IMenuOption option)
        {
            if (!option.Children || option is IMenuOptionInline)
                return;

            if (StateManager.OptionGroupManagerCache == null)
                StateManager.OptionGroupManagerCache = new Dictionary<long, OptionGroupManagerCacheItem>();

            StateManager.OptionGroupManagerCache[option.Id] = new OptionGroupManagerCacheEntry
            {
                OptionGroupManager = OptionGroupManager,
                SelectedOption = option,
                AutoContinue = OptionGroups.FirstOrDefault(group => group.Options.Contains(option))?.AutoContinue ?? false,
                ParentOptionId = ParentOptionId
            };
        }

        /// <summary>
        /// Also records which option this screen itself belongs to, so ProcessAutoContinue can go
        /// on to the screen below.
        /// </summary>
        private class OptionGroupManagerCacheEntry : OptionGroupManagerCacheItem
        {
            public long? ParentOptionId { get; set; }
        }
    }
}
