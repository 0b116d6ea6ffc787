// Stand-in for MvvmCross 5's navigation types (requests, bundles, presentation hints, view dispatcher, view-model loader, string/type parsing of parameters).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues, IDictionary<string, string> presentationValues)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValues;
            PresentationValues = presentationValues;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    /// <summary>
    /// Constructs the view model through the IoC container, calls its public Init methods with the
    /// request's parameter values (most derived class first), then Start, then Initialize. Tasks
    /// returned by Init and Initialize are not waited for; a fault is written to the error output
    /// when the task ends.
    /// </summary>
    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)MvxSimpleIoCContainer.Instance.IocConstruct(request.ViewModelType);
            var parameterValues = new Dictionary<string, string>(request.ParameterValues ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);

            var initMethods = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init")
                .OrderByDescending(m => Depth(m.DeclaringType));
            foreach (var init in initMethods)
            {
                if (init.Invoke(viewModel, InitArguments(init.GetParameters(), parameterValues)) is Task task)
                    Observe(task);
            }

            viewModel.Start();
            Observe(viewModel.Initialize());
            return viewModel;
        }

        /// <summary>
        /// A single parameter of a type the parser cannot read is built with its parameterless
        /// constructor and its settable properties are filled by name. Otherwise each parameter is
        /// read by name; a missing one gets its default.
        /// </summary>
        private static object[] InitArguments(ParameterInfo[] parameters, IDictionary<string, string> values)
        {
            if (parameters.Length == 1 && !MvxStringToTypeParser.TypeSupported(parameters[0].ParameterType))
            {
                var type = parameters[0].ParameterType;
                var parameterObject = Activator.CreateInstance(type);
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
                {
                    if (values.TryGetValue(property.Name, out var text) && MvxStringToTypeParser.TypeSupported(property.PropertyType))
                        property.SetValue(parameterObject, MvxStringToTypeParser.ReadValue(text, property.PropertyType));
                }
                return new[] { parameterObject };
            }

            return parameters
                .Select(p => values.TryGetValue(p.Name, out var text)
                    ? MvxStringToTypeParser.ReadValue(text, p.ParameterType)
                    : p.HasDefaultValue ? p.DefaultValue : null)
                .ToArray();
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }

        private static async void Observe(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }
    }
}

namespace MvvmCross.Core.Views
{
    /// <summary>
    /// Implemented by the platform presenter.
    /// </summary>
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);

        bool ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Core.Platform
{
    public static class MvxStringToTypeParser
    {
        public abstract class ValueParser
        {
            protected abstract bool TryParse(string input, out object result);
        }

        /// <summary>
        /// Strings, primitives, decimals, enums, DateTime, Guid and their nullable forms.
        /// </summary>
        internal static bool TypeSupported(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type.IsPrimitive || type.IsEnum
                || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        internal static object ReadValue(string text, Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                if (string.IsNullOrEmpty(text))
                    return null;
                type = underlyingType;
            }

            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Invariant culture; DateTime in the round-trip format, so ReadValue gets the same value
        /// back.
        /// </summary>
        internal static string WriteValue(object value)
        {
            if (value is DateTime dateTime)
                return dateTime.ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public static class MvxSimplePropertyDictionaryExtensionMethods
    {
        /// <summary>
        /// The public readable properties whose types MvxStringToTypeParser reads, as strings.
        /// Properties of other types and null values are left out.
        /// </summary>
        public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
        {
            var dictionary = new Dictionary<string, string>();
            if (input == null)
                return dictionary;

            foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || !MvxStringToTypeParser.TypeSupported(property.PropertyType))
                    continue;
                var value = property.GetValue(input);
                if (value != null)
                    dictionary[property.Name] = MvxStringToTypeParser.WriteValue(value);
            }
            return dictionary;
        }
    }
}
