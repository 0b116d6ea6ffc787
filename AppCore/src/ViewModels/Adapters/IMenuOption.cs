/*
 * Defines a bindable menu option for the view layer. It raises property change notifications
 * through MvvmCross and inherits a quantity and calorie data from its base interfaces. It also
 * exposes identity, cost, display names, labels, images, navigation style and metadata.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using MvvmCross.Core.ViewModels;
using MibeRex;
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.ViewModels.Adapters
{
    public interface IMenuOption : IMvxNotifyPropertyChanged, IQuantifiable, ICalorieItem
    {
        long Id { get; }
        decimal Cost { get; }
        bool Children { get; }
        bool IsDefault { get; }
        string DisplayGroupName { get; }
        string DisplayGroupOptionName { get; }
        IList<BindableOptionCustomField> Fields { get; }

        /// <summary>
        /// IsSelected and SelectedSubOptions are the only settable members here besides the
        /// inherited Quantity, so they carry the option's changing selection state.
        /// </summary>
        bool IsSelected { get; set; }

        IList<OptionSelectionItem> SelectedSubOptions { get; set; }

        string Name { get; }

        string CostOverrideLabel { get; }

        IEnumerable<Image> Images { get; }

        IList<MenuItemLabel> MenuItemLabels { get; }

        MenuItemLabel SodiumMenuItemLabel { get; }

        bool AdjustsParentPrice { get; }

        NavigationStyle NavigationStyle { get; }

        bool IsSingleSelection { get; }

        bool HideCost { get; }

        bool IsVisible { get; }

        bool OptionGroupSupportsChoiceQuantities { get; }

        MetadataCollection Metadata { get; }

        bool IsEditable { get; }
    }
}
