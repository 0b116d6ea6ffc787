/*
 * Defines a bindable group of menu options with nullable limits: minimum and maximum selects,
 * aggregate quantity bounds and per-choice quantity bounds.
 */
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public interface IMenuOptionGroup : IMvxNotifyPropertyChanged
    {
        long Id { get; }

        string Description { get; }

        bool Mandatory { get; }

        int? MinSelects { get; }

        int? MaxSelects { get; }

        bool SupportsChoiceQuantities { get; }

        int? MinAggregateQuantity { get; }

        int? MaxAggregateQuantity { get; }

        int? MinChoiceQuantity { get; }

        int? MaxChoiceQuantity { get; }

        bool HideChoiceCost { get; }

        string CostOverrideLabel { get; }

        IEnumerable<IMenuOption> SelectedOptions { get; }

        bool AutoContinue { get; }

        /// <summary>
        /// Options is settable, while SelectedOptions is read-only.
        /// </summary>
        IList<IMenuOption> Options { get; set; }

        /// <summary>
        /// IsRequired is a method declared alongside the Mandatory property; how the two relate is
        /// left to the implementation.
        /// </summary>
        bool IsRequired();

        string ExplanationText { get; }

        bool HasExplanationText { get; }

        MetadataCollection Metadata { get; }
    }
}
