/*
 * Points MvvmCross JSON localization at the AppResources/Text folder, loading the single file
 * "language" under the key "Language".
 */
using System.Collections.Generic;
using MvvmCross.Plugins.JsonLocalization;

namespace AppCore.Configuration
{
    public class TextProviderBuilder : MvxTextProviderBuilder
    {
        public TextProviderBuilder() : base("Olo", "AppResources/Text")
        {
        }

        protected override IDictionary<string, string> ResourceFiles
            => new Dictionary<string, string> { { "Language", "language" } };
    }
}
