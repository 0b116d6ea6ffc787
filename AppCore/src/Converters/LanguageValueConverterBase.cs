/*
 * Two base classes, one typed and one untyped, that give value converters a localization binder.
 * The binder is stored once at construction and exposed read-only as Language, so subclasses can
 * look up text.
 */
using MvvmCross.Localization;
using MvvmCross.Platform.Converters;

namespace AppCore.Converters
{
    public abstract class LanguageValueConverterBase<From, To> : MvxValueConverter<From, To>
    {
        public IMvxLanguageBinder Language { get; }

        public LanguageValueConverterBase(IMvxLanguageBinder languageBinder)
        {
            Language = languageBinder;
        }
    }

    public abstract class LanguageValueConverterBase : MvxValueConverter
    {
        public IMvxLanguageBinder Language { get; }

        public LanguageValueConverterBase(IMvxLanguageBinder languageBinder)
        {
            Language = languageBinder;
        }
    }
}
