/*
 * Bundles an option group manager with the option selected in it and an AutoContinue flag, so they
 * can be kept together as one entry.
 */
using AppCore.Services;
using AppCore.ViewModels.Adapters;

namespace AppCore.Data.Entities
{
    public class OptionGroupManagerCacheItem 
    {
        public IOptionGroupManager OptionGroupManager { get; set; }
        public IMenuOption SelectedOption { get; set; }

        public bool AutoContinue { get; set; }
    }
}
