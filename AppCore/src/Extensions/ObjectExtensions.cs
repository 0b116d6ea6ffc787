/*
 * Collects small helpers for reflection checks, name cleanup, ordering with blank keys first,
 * payment and menu option filtering, and null reporting. Several helpers change their input in
 * place: ProcessRestaurantName writes through a property setter, and both CleanUpNames overloads
 * trim text on the objects they receive and then return those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Adapters.Checkout;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class ObjectExtensions
    {
        public static bool HasAttribute<TAttribute>(this object caller) where TAttribute : Attribute
        {
            // Checks the runtime type of caller, not a static type, and counts attributes
            // inherited from base types.
            return caller.GetType().GetTypeInfo().IsDefined(typeof(TAttribute), true);
        }
        
        public static void ProcessRestaurantName<T>(
            this T obj,  
            IAppConfiguration configuration, 
            Expression<Func<T, string>> name)
        {
            // Without a configured prefix, the name is left untouched.
            if (string.IsNullOrWhiteSpace(configuration.StoreNamePrefix))
            {
                return;
            }

            // Only a direct property access such as x => x.Name works; any other expression shape,
            // or a field, makes the method do nothing.
            var memberExpression = name.Body as MemberExpression;
            if (memberExpression == null)
            {
                return;
            }

            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                return;
            }

            // Example: prefix "Cafe" and name "CAFE Downtown" match once both are lower-cased, and
            // Substring(5) on the original leaves "Downtown".
            var prefix = configuration.StoreNamePrefix.ToLower() + " ";

            var restaurantName = (string)property.GetValue(obj);
            if (restaurantName.ToLower().StartsWith(prefix))
            {
                property.SetValue(obj, restaurantName.Substring(prefix.Length));
            }
        }

        public static ILookup<string, T> GroupWithEmptyKeysFirst<T>(this IEnumerable<T> items, Func<T, string> keySelector)
        {
            // Sorting descending on a bool puts blank keys first. ToLookup keeps groups in order
            // of first appearance, so the empty-key group comes first. Null and whitespace keys
            // all trim to the empty key.
            return (items ?? Enumerable.Empty<T>())
                .OrderByDescending(i => string.IsNullOrWhiteSpace(keySelector(i)))
                .ToLookup(i => (keySelector(i) ?? string.Empty).Trim());
        }
        public static IEnumerable<T> OrderWithEmptyKeysFirst<T>(this IEnumerable<T> items, Func<T, string> keySelector)
        {
            // OrderByDescending is stable, so items keep their original order within the blank
            // part and within the non-blank part.
            return (items ?? Enumerable.Empty<T>())
                .OrderByDescending(i => string.IsNullOrWhiteSpace(keySelector(i)));
                
        }
        
        internal static OptionGroup CleanUpNames(this OptionGroup optionGroup)
        {
            // TrimEnd removes every trailing colon, so "Size::" becomes "Size".
            if (!string.IsNullOrWhiteSpace(optionGroup.Description))
                optionGroup.Description = optionGroup.Description.TrimEnd(':');

            // Options must be non-null; an option with a null Fields list contributes nothing.
            foreach (var field in optionGroup.Options.SelectMany(option =>
                (option.Fields ?? new List<OptionCustomField>())))
            {
                if (!string.IsNullOrWhiteSpace(field.Label))
                    field.Label = field.Label.TrimEnd(':');
            }

            return optionGroup;
        }

        internal static IEnumerable<OptionGroup> CleanUpNames(this IEnumerable<OptionGroup> optionGroups)
        {
            // Runs eagerly, then returns the same sequence instance, or null if null was passed
            // in.
            foreach (var optionGroup in optionGroups ?? new List<OptionGroup>())
            {
                optionGroup.CleanUpNames();
            }

            return optionGroups;
        }

        public static IEnumerable<IPaymentOption> GetTippableOptions(
            this IEnumerable<IPaymentOption> options)
        {
            // The type check compares exact types, so a subclass of PayInStoreOption would still
            // pass. Filtering is deferred until the result is enumerated.
            return (options ?? Enumerable.Empty<IPaymentOption>())
                .Where(o => o.Amount > decimal.Zero && o.GetType() != typeof(PayInStoreOption));
        }

        public static IEnumerable<object> GetFlattenedListOfOptions(this IEnumerable<IMenuOption> options)
        {
            var flattenedOptions = new List<object>();

            foreach (var option in options)
            {
                // Hidden options are left out, but their fields are still added, each field list
                // following its option's position.
                if (option.IsVisible)
                    flattenedOptions.Add(option);

                if (option.Fields != null)
                    flattenedOptions.AddRange(option.Fields);
            }

            return flattenedOptions;
        }

        public static string NullCheckToString(this object obj)
        {
            // Returns "True" when obj is null and "False" otherwise; it never returns the object's
            // own text.
            return (obj == null).ToString();
        }
    }
}
