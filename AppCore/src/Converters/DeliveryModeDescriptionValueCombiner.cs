/*
 * Combines a DeliveryMode source step with an optional Restaurant step into friendly delivery-mode
 * text.
 */
using System.Collections.Generic;
using MvvmCross.Binding.Combiners;
using MvvmCross.Binding.Bindings.SourceSteps;
using System.Linq;
using MibeRex.Entities;
using AppCore.ViewModels.Adapters;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class DeliveryModeDescriptionValueCombiner : MvxValueCombiner
    {
        public override bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            var checkedSteps = (steps ?? Enumerable.Empty<IMvxSourceStep>()).ToList();

            // The first step must yield a DeliveryMode; if it does not, the value is an empty
            // string and false is returned.
            if (checkedSteps.Count == 0 || checkedSteps[0] == null || !(checkedSteps[0].GetValue() is DeliveryMode))
            {
                value = string.Empty;
                return false;
            }

            Restaurant restaurant = null;
            // A missing, null or non-Restaurant second step leaves the restaurant null, so the
            // text is built without one.
            if (checkedSteps.Count > 1 && checkedSteps[1] != null) restaurant = checkedSteps[1].GetValue() as Restaurant;

            // A found restaurant is wrapped in a BindableRestaurant before it is passed to the
            // extension.
            value = ((DeliveryMode)checkedSteps[0].GetValue()).GetFriendlyDescription(restaurant == null ? null : new BindableRestaurant(restaurant));
            return true;
        }
    }
}
