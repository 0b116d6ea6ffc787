/*
 * Inverts LanguageVisibilityConverter, so the view shows only when the localized text for the
 * parameter key is blank.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Base;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class InvertedLanguageVisibilityConverter : LanguageVisibilityConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            // A value that is not a view model stays collapsed rather than being inverted to
            // visible. A null parameter, though, collapses in the base and so shows here.
            if (!(value is ViewModelBase))
                return MvxVisibility.Collapsed;

            return (base.Convert(value, parameter, culture) == MvxVisibility.Collapsed) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
