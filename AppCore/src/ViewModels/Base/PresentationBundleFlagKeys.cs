using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace AppCore.ViewModels.Base
{
    /// <summary>
    /// Presentation bundles carrying the presenter's flag keys.
    /// </summary>
    public static class PresentationBundleFlagKeys
    {
        /// <summary>
        /// Clears the modal stack and shows the next view model. A new bundle on every read.
        /// </summary>
        public static IMvxBundle ClearModalStackAndContinueBundle
            => new MvxBundle(new Dictionary<string, string> { { "__CLEAR_MODAL_STACK__", "" } });
    }
}
