/*
 * Shows one sub-menu from the app configuration as its own menu screen. Init takes a menu id and
 * title, then searches the combined main and home menu items level by level for a SubMenuItem with
 * that id. If none is found it closes the screen. Otherwise the found item's children become
 * AllMenuItems, and the base class filters them for display.
 */
using System.Collections.Generic;
using System.Linq;

using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;

using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels
{
    [DoesNotRequireLoading]
    public class SubMenuViewModel : MenuViewModelBase
    {
        public SubMenuViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore)
        {
        }

        public void Init(NavigationParameters parameters)
        {
            Title = parameters.Title;

            // Union merges the main and home lists and drops items that compare equal, so an item
            // present in both is searched once.
            var subMenu = getSubMenu(parameters.MenuId, Configuration.MainMenuItems.Union(Configuration.HomeMenuItems).ToList());

            if(subMenu == null)
            {
                Close(this);
                return;
            }

            // This is the subclass's own field behind AllMenuItems, not the base class's cached
            // visible list; UpdateVisibleMenuItems then filters it and raises the change.
            _menuItems = subMenu.MenuItems;
            UpdateVisibleMenuItems();
        }

        public string? Title { get; private set; }

        private IEnumerable<IMenuItem> _menuItems = Enumerable.Empty<IMenuItem>();
        protected override IEnumerable<IMenuItem> AllMenuItems => _menuItems;

        /// <summary>
        /// Checks the SubMenuItems at the current level first, then recurses into all their
        /// children pooled together. For example, id "b" under sub-menu "a" is found on the second
        /// pass. Returns null for an empty level; two matches at one level make SingleOrDefault
        /// throw.
        /// </summary>
        private SubMenuItem? getSubMenu(string menuId, IList<IMenuItem> items)
        {
            if(items == null || !items.Any())
                return null;

            var subMenus = items.OfType<SubMenuItem>().ToList();

            var subMenu = subMenus.SingleOrDefault(item => item.Id == menuId);

            return subMenu ?? getSubMenu(menuId, subMenus.SelectMany(menu => menu.MenuItems).ToList());
        }

        public class NavigationParameters
        {
            public string? MenuId { get; set; }
            public string? Title { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string title, string menuId)
            {
                MenuId = menuId;
                Title = title;
            }
        }
    }
}
