/*
 * Shows a view only when the parameter names a resource key whose text, looked up through the
 * bound view model's language binder, is not blank.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Base;
using MvvmCross.Platform.UI;

namespace AppCore.Converters
{
    public class LanguageVisibilityConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            var viewModel = value as ViewModelBase;
            // Without a view model or a key, the view stays collapsed.
            if (viewModel == null || parameter == null)
                return MvxVisibility.Collapsed;

            var text = viewModel.Language.GetText(parameter.ToString());
            return string.IsNullOrWhiteSpace(text) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
