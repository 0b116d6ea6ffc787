/*
 * Extends IMenuOption for inline display with first, second and third sub-options plus a full
 * list. It also adds a settable inline selection, a selection command and SelectDefault.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using MibeRex;
using System.Collections.Generic;
using System.Windows.Input;

namespace AppCore.ViewModels.Adapters
{
    #region Options
    public interface IMenuOptionInline : IMenuOption
    {
        InlineOptionSelection InlineSelection { get; set; }

        bool HasThirdOption { get; }

        IMenuOption InlineFirstOption { get; }

        IMenuOption InlineSecondOption { get; }

        IMenuOption InlineThirdOption { get; }

        IList<IMenuOption> InlineOptions { get; }

        /// <summary>
        /// Here SelectedOptions is a single OptionSelection value, not a list.
        /// </summary>
        OptionSelection SelectedOptions { get; }

        ICommand InlineSelectionCommand { get; }

        void SelectDefault();
    }
    #endregion
}
