// Stand-in for MvvmCross 5's binding types that the view models' converters build on (value converters, visibility, value combiners, source steps, wrapping command).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;

namespace MvvmCross.Platform.Converters
{
    public abstract class MvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public abstract class MvxValueConverter<TFrom, TTo>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TFrom)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

namespace MvvmCross.Platform.UI
{
    public enum MvxVisibility
    {
        Visible,
        Collapsed
    }
}

namespace MvvmCross.Plugins.Visibility
{
    /// <summary>
    /// Converts to an MvxVisibility (the platform would turn it into its own visibility value).
    /// </summary>
    public abstract class MvxBaseVisibilityValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, parameter, culture);
        }

        protected abstract MvxVisibility Convert(object value, object parameter, CultureInfo culture);

        /// <summary>
        /// null is false; a bool is itself; a number is true when above zero; a string is true
        /// when it has non-whitespace text; anything else is defaultValue.
        /// </summary>
        protected virtual bool IsATrueValue(object value, object parameter, bool defaultValue)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool boolValue:
                    return boolValue;
                case int intValue:
                    return intValue > 0;
                case double doubleValue:
                    return doubleValue > 0;
                case string stringValue:
                    return !string.IsNullOrWhiteSpace(stringValue);
                default:
                    return defaultValue;
            }
        }
    }
}

namespace MvvmCross.Binding.Bindings.SourceSteps
{
    public interface IMvxSourceStep
    {
        object GetValue();
    }
}

namespace MvvmCross.Binding.Combiners
{
    public abstract class MvxValueCombiner
    {
        public abstract bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value);
    }
}

namespace MvvmCross.Binding.ValueConverters
{
    /// <summary>
    /// Runs the wrapped command with a fixed parameter, whatever parameter it is given.
    /// </summary>
    public class MvxWrappingCommand : ICommand
    {
        private readonly ICommand _wrapped;
        private readonly object _commandParameterOverride;

        public MvxWrappingCommand(ICommand wrapped, object commandParameterOverride)
        {
            _wrapped = wrapped;
            _commandParameterOverride = commandParameterOverride;
        }

        public event EventHandler CanExecuteChanged
        {
            add => _wrapped.CanExecuteChanged += value;
            remove => _wrapped.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter)
        {
            return _wrapped.CanExecute(_commandParameterOverride);
        }

        public void Execute(object parameter)
        {
            _wrapped.Execute(_commandParameterOverride);
        }
    }
}
