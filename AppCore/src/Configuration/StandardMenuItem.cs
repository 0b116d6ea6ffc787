/*
 * Defines the entries of a navigation menu, each implementing IMenuItem with display text, an icon
 * path and a target: a view-model type, a web URL, a nested list of items, or an order mode to
 * start or to search locations for. Every entry answers IsVisible for the current user, where null
 * means no one is signed in, and a key-value store. Five of the eight classes always return true.
 * RecentOrdersMenuItem and FavoritesMenuItem show only for a signed-in user, and
 * ViewMostRecentGuestOrderMenuItem shows only for a guest with a stored most recent order.
 */
using System;
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.ViewModels.User;

namespace AppCore.Configuration
{
    public class StandardMenuItem : IMenuItem
    {
        public Type ViewModelType { get; private set; }
        public string Text { get; private set; }
        public string IconPath { get; private set; }

        public StandardMenuItem(string text, string iconPath, Type viewModelType)
        {
            Text = text;
            ViewModelType = viewModelType;
            IconPath = iconPath;
        }

        /// <summary>
        /// Virtual only here, so the two StandardMenuItem subclasses can narrow visibility while
        /// keeping the view-model navigation target.
        /// </summary>
        public virtual bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }

    public class WebViewMenuItem : IMenuItem
    {
        public string Text { get; private set; }
        public string Url { get; private set; }
        public string IconPath { get; private set; }

        public WebViewMenuItem(string text, string iconPath, string url)
        {
            Text = text;
            Url = url;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }

    public class SubMenuItem : IMenuItem
    {
        public string Text { get; private set; }
        public IEnumerable<IMenuItem> MenuItems { get; private set; } 
        public string IconPath { get; private set; }

        /// <summary>
        /// Each instance gets a new GUID string, so two submenus with the same text and icon still
        /// have distinct ids; visible only inside this assembly.
        /// </summary>
        internal string Id { get; private set; }

        public SubMenuItem(string text, string iconPath, IEnumerable<IMenuItem> menuItems)
        {
            Text = text;
            MenuItems = menuItems;
            IconPath = iconPath;
            Id = Guid.NewGuid().ToString();
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }

    public class StartOrderMenuItem : IMenuItem
    {
        public string Text { get; }

        /// <summary>
        /// Tells the order flow which mode (such as pickup or delivery) to start with when this
        /// entry is chosen.
        /// </summary>
        public MibeRex.Entities.OrderMode OrderMode { get; private set; }

        public string IconPath { get; }

        public StartOrderMenuItem(string text, string iconPath, MibeRex.Entities.OrderMode mode)
        {
            Text = text;
            OrderMode = mode;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }

    public class LocationsMenuItem : IMenuItem
    {
        public string Text { get; private set; }

        public MibeRex.Entities.OrderMode OrderMode { get; private set; }
        
        public string IconPath { get; private set; }

        public LocationsMenuItem(string text, string iconPath, MibeRex.Entities.OrderMode mode)
        {
            Text = text;
            OrderMode = mode;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return true;
        }
    }

    public class RecentOrdersMenuItem : StandardMenuItem
    {
        /// <summary>
        /// Fixes the navigation target to RecentOrdersViewModel, so callers pass only text and
        /// icon.
        /// </summary>
        public RecentOrdersMenuItem(string text, string iconPath)
            : base(text, iconPath, typeof(RecentOrdersViewModel))
        {
        }

        public override bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return user != null;
        }
    }

    public class ViewMostRecentGuestOrderMenuItem : IMenuItem
    {
        public string Text { get; private set; }

        public string IconPath { get; private set; }

        public ViewMostRecentGuestOrderMenuItem(string text, string iconPath)
        {
            Text = text;
            IconPath = iconPath;
        }

        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            // The && short-circuits, so the store is queried only when user is null; in that case
            // keyValueStore must be non-null, while a signed-in user never touches it.
            return user == null && keyValueStore.GetMostRecentOrder() != null;
        }
    }

    public class FavoritesMenuItem : StandardMenuItem
    {
        public FavoritesMenuItem(string text, string iconPath)
            : base(text, iconPath, typeof(FavoritesViewModel))
        {
        }

        /// <summary>
        /// Same signed-in rule as RecentOrdersMenuItem; with a null user the favorites entry is
        /// hidden.
        /// </summary>
        public override bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return user != null;
        }
    }
}
