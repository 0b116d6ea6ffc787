using MvvmCross.Core.Platform;

namespace AppCore.Converters
{
    /// <summary>
    /// This converter is used to facilitate the conversion of string representations to <see cref="decimal"/> types in the Binding framework.
    /// </summary>
    public class DecimalParser : MvxStringToTypeParser.ValueParser
    {
        protected override bool TryParse(string input, out object result)
        {
            decimal castResult;
            // Parses using the current culture. On failure, result holds zero and false is
            // returned.
            var success = decimal.TryParse(input, out castResult);
            result = castResult;
            return success;
        }
    }
}
