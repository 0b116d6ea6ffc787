/*
 * Combines binding source steps into an order-status description: step 0 must yield an OrderState,
 * step 1 supplies the language binder, and an optional step 2 supplies a Restaurant.
 */
using MvvmCross.Binding.Combiners;
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class OrderStatusValueCombiner : MvxValueCombiner
    {
        public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            var stepsList = steps?.ToList() ?? Enumerable.Empty<IMvxSourceStep>().ToList();
            // No steps, a null first step, or a first value that is not an OrderState all give an
            // empty string and false.
            if (!(stepsList.Count != 0 && stepsList[0] != null) || !(stepsList[0].GetValue() is OrderState))
            {
                value = string.Empty;
                return false;
            }

            // Indexed without a count check, so at least two steps must be supplied once step 0
            // passes; a value that is not a binder becomes null.
            var langBinder = stepsList[1].GetValue() as IMvxLanguageBinder;

            Restaurant restaurant = null;
            if (stepsList.Count > 2 && stepsList[2] != null)
                restaurant = stepsList[2].GetValue() as Restaurant;

            value = ((OrderState)stepsList[0].GetValue()).GetFriendlyDescription(langBinder, restaurant);

            return true;
        }
    }
}
