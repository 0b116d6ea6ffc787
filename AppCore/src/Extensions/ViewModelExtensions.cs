/*
 * Supplies reflection and error-logging helpers for view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;

namespace AppCore.Extensions
{
    public static class ViewModelExtensions
    {
        /// <summary>
        /// Returns the constructed IReturn&lt;&gt; interface the view model implements, null if
        /// there is none; SingleOrDefault throws if there is more than one.
        /// </summary>
        public static Type ReturnInterface(this IMvxViewModel input) =>
            input.GetType().GetTypeInfo().ImplementedInterfaces
                .SingleOrDefault(@interface => @interface.IsConstructedGenericType && 
                                               @interface.GetGenericTypeDefinition() == typeof(IReturn<>));

        public static void LogDiagnostics(this ViewModelBase viewModel,
            Exception e,
            string message,
            params Tuple<string, string>[] extras)
        {
            // Values are the "True" or "False" strings from NullCheckToString. e must be non-null
            // because e.Source is read directly. With a null view model, ?. skips the whole chain,
            // so LanguageNull is null.
            var diagnosticsPayload = new Dictionary<string, string>
            {
                { "ViewModelNull", viewModel.NullCheckToString() },
                { "Source", e.Source.NullCheckToString() },
                { "LanguageNull", viewModel?.Language.NullCheckToString() },
            };
            
            // Extras overwrite entries that have the same key, including the three above.
            foreach (var extra in extras) diagnosticsPayload[extra.Item1] = extra.Item2;
            
            // The original exception becomes the inner exception of an InvalidDataException that
            // carries message; nothing is logged when viewModel is null.
            viewModel?.Logger.Error(new System.IO.InvalidDataException(message, e), diagnosticsPayload);
        }
    }
}
