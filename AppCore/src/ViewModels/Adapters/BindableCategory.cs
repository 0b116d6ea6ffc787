using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// A menu category in the vendor menu. IncludeImages is the same for every category of a menu,
    /// so the list shows images for all of them or for none.
    /// </summary>
    public class BindableCategory
    {
        private readonly Category _category;

        public BindableCategory(Category category, bool includeImages)
        {
            _category = category;
            IncludeImages = includeImages;
        }

        public long Id => _category.Id;

        public string Name => _category.Name;

        public string Description => _category.Description;

        /// <summary>
        /// Null unless IncludeImages is set.
        /// </summary>
        public IList<Image> Images => IncludeImages ? _category.Images : null;

        public bool IncludeImages { get; }
    }
}
