/*
 * Menu entry whose text, subtitle, context and visibility come from delegates evaluated on every
 * read, so they follow current state instead of values fixed when the item was built; only the
 * icon path and command are set once. The constructor is internal, so only code in this assembly
 * can create one, and it stores each delegate without checking it.
 */
using System;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using MvvmCross.Core.ViewModels;
using System.Resources;

namespace AppCore.Configuration
{
    // This is fairly specific for menu items that open viewmodels that have a view model request.  Eventually that could grow if need be.
    public class ViewModelCommandMenuItem : IMenuItem
    {
        private readonly Func<object> _getContext;
        private readonly Func<string> _getText;
        private readonly Func<string> _getSubtitle;
        private readonly Func<bool> _isVisible;

        public string Text
        {
            get { return _getText();}
        }

        public string Subtitle
        {
            get { return _getSubtitle(); }
        }


        public string IconPath { get; private set; }

        public object Context
        {
            get { return _getContext(); }
        }
        public MvxCommand Command { get; private set; }

        internal ViewModelCommandMenuItem(Func<object> getContext, Func<string> getText, Func<string> getSubtitle, string iconPath, Func<bool> isVisible, MvxCommand command)
        {
            _getContext = getContext;
            _getText = getText;
            _isVisible = isVisible;
            _getSubtitle = getSubtitle;
            Command = command;
            IconPath = iconPath;
        }

        /// <summary>
        /// Ignores both the user and the key-value store; visibility depends only on the supplied
        /// delegate.
        /// </summary>
        public bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return _isVisible();
        }
    }
}
