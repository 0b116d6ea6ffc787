/*
 * Checks bindable custom fields in order and returns the first failure, with a localized message
 * and the field's position, or success paired with Constants.InvalidIndex.
 */
using System;
using System.Collections.Generic;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Extensions
{
    public static class ValidationExtensions
    {
        public static Tuple<CommandValidationResult, int> Validate(
            this IEnumerable<BindableCustomField> customFields, IMvxLanguageBinder language)
        {
            var erroredFieldIndex = 0;
                    
            foreach (var customField in customFields)
            {
                CommandValidationResult result = null;
                        
                // A required field with a blank value fails with the missing-value text built from
                // its Label, and its regex is then not tried.
                if (customField.IsRequired && 
                    string.IsNullOrWhiteSpace(customField.Value))
                {
                    result = CommandValidationResult.Failure(
                    language.GetText("ValidationExtension_MissingValue_Message", customField.Label));
                    
                }
                else if (!string.IsNullOrWhiteSpace(customField.ValidationRegex) && 
                         !string.IsNullOrWhiteSpace(customField.Value))
                {
                    // The pattern is only applied to non-blank values, so an optional empty field
                    // passes. A new Regex is built for each field checked.
                    var regex = new System.Text.RegularExpressions.Regex(customField.ValidationRegex);
                    if (!regex.IsMatch(customField.Value))
                        result = CommandValidationResult.Failure(
                        language.GetText("ValidationExtension_InvalidValue_Message", customField.Label));
                }

                // Stops at the first failure; the index counts every field enumerated before it,
                // starting at 0.
                if (result != null)
                    return Tuple.Create(result, erroredFieldIndex);

                erroredFieldIndex++;
            }
            
            return Tuple.Create(CommandValidationResult.Success(), Constants.InvalidIndex);
        }
    }
}
