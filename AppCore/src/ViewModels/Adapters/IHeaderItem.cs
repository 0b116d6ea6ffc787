/*
 * Read-only data for a section header: title, required flag, nullable selection limits and option
 * count, and explanation text.
 */
namespace AppCore.ViewModels.Adapters
{
    public interface IHeaderItem
    {
        string Title { get; }

        bool Required { get; }

        int? MinSelects { get; }

        int? MaxSelects { get; }

        int? OptionCount { get; }

        bool DisplayInstructions { get; }

        bool SubtitleVisible { get; }

        string ExplanationText { get; }
    }
}
