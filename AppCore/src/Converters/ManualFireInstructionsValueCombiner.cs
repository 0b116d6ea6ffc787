/*
 * Combines bound sources into manual fire instructions text. The first source is a DeliveryMode,
 * the second the language binder and an optional third a Restaurant, all handed to
 * GetManualFireInstructions.
 */
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Binding.Combiners;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class ManualFireInstructionsValueCombiner : MvxValueCombiner
    {
        public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            var stepsArray = (steps ?? Enumerable.Empty<IMvxSourceStep>()).ToList();
            // Without a DeliveryMode first, the combiner reports failure with an empty string as
            // the value.
            if (stepsArray.Count == 0 || stepsArray[0] == null || !(stepsArray[0].GetValue() is DeliveryMode))
            {
                value = string.Empty;
                return false;
            }

            // Index 1 is read without a count check, so a binding whose first source is a
            // DeliveryMode must supply at least two sources.
            var language = stepsArray[1].GetValue() as IMvxLanguageBinder;

            Restaurant restaurant = null;
            // A missing third source leaves restaurant null.
            if (stepsArray.Count > 2 && stepsArray[2] != null)
                restaurant = stepsArray[2].GetValue() as Restaurant;

            value = ((DeliveryMode)stepsArray[0].GetValue()).GetManualFireInstructions(restaurant, language);

            return true;
        }
    }
}
