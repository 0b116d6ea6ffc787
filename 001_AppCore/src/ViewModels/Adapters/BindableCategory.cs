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

        public bool IncludeImages { get; }
    }
}
