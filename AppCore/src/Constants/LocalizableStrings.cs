/*
 * Supplies the key strings for the cancel button and the new credit card form, so callers pass a
 * constant rather than typing the key.
 */
namespace AppCore.Constants
{
    /// <summary>
    /// Text keys looked up through the language binder. Each value is the key's own name.
    /// </summary>
    public static class LocalizableStrings
    {
        /// <summary>
        /// The string value, not the constant's name, is what gets passed to the binder. Renaming a
        /// constant therefore also needs its value changed to keep the two alike.
        /// </summary>
        public const string Button_Cancel = "Button_Cancel";
        public const string PayWithNewCreditCard_SelectCountryLabel = "PayWithNewCreditCard_SelectCountryLabel";
        public const string PayWithNewCreditCard_Validation_ErrorMessage_CreditCardNumber = "PayWithNewCreditCard_Validation_ErrorMessage_CreditCardNumber";
        public const string PayWithNewCreditCard_Validation_ErrorMessage_Cvv = "PayWithNewCreditCard_Validation_ErrorMessage_Cvv";
        /// <summary>
        /// This key is for an empty billing zip code. The next key is for one that was entered but
        /// is not valid.
        /// </summary>
        public const string PayWithNewCreditCard_Validation_ErrorMessage_MissingBillingZipCode = "PayWithNewCreditCard_Validation_ErrorMessage_MissingBillingZipCode";
        public const string PayWithNewCreditCard_Validation_ErrorMessage_InvalidBillingZipCode = "PayWithNewCreditCard_Validation_ErrorMessage_InvalidBillingZipCode";
        public const string PayWithNewCreditCard_Validation_ErrorMessage_ExpirationMonth = "PayWithNewCreditCard_Validation_ErrorMessage_ExpirationMonth";
        public const string PayWithNewCreditCard_Validation_ErrorMessage_ExpirationYear = "PayWithNewCreditCard_Validation_ErrorMessage_ExpirationYear";
        /// <summary>
        /// This is kept apart from the month and year keys, so a well-formed date that has already
        /// passed gets its own message.
        /// </summary>
        public const string PayWithNewCreditCard_Validation_ErrorMessage_ExpirationInPast = "PayWithNewCreditCard_Validation_ErrorMessage_ExpirationInPast";
    }
}
