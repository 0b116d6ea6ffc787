/*
 * Validates and formats user-entered strings: email, password, phone, card and postal code inputs.
 * It also offers substring, enum parsing, hashing and empty-to-null helpers. Phone and card checks
 * share TrimNumber, which keeps only numeric characters, and card validation runs those digits
 * through GetLuhnScore after counting them. Validators return false on null or blank input, while
 * CleanPhoneNumber and FormatPhoneNumber pass input straight to Regex, which throws on null.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MibeRex;
using PCLCrypto;

namespace AppCore.Extensions
{
    public static class StringExtensions
    {
        public static bool IsValidEmailAddress(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            input = input.Trim();

            // The last '@' separates the local part from the domain; an '@' at index 0, or none at
            // all (-1), fails.
            var indexOfAt = input.LastIndexOf('@');

            if (indexOfAt < 1)
                return false;

            var indexOfDot = input.IndexOf('.', indexOfAt + 1);

            if (indexOfDot <= indexOfAt + 1 || indexOfDot > input.Length - 2)
                return false;

            // A comma, space or semicolon anywhere in the trimmed text rejects the address.
            return input.IndexOfAny(new [] { ',', ' ', ';' }) >= 0 ? false : true;
        }
        
        public static bool IsValidPassword(this string input)
        {
            // Length is measured after trimming, so surrounding spaces do not count toward the 7.
            return !string.IsNullOrWhiteSpace(input) && input.Trim().Length >= 7;
        }

        private static string TrimNumber(this string original) =>
            string.IsNullOrEmpty(original) ? string.Empty : original.ToCharArray().Where(char.IsNumber).Aggregate("", (current, t) => current + t.ToString());

        /// <summary>
        /// Separators are ignored; the count of numeric characters goes to In with 10 and 11.
        /// </summary>
        public static bool IsValidPhoneNumber(this string input) => !string.IsNullOrEmpty(input) && TrimNumber(input).Length.In(10, 11);


        public static string CleanPhoneNumber(this string number)
        {
            var digitsOnly = new Regex(@"[^\d]");
            return digitsOnly.Replace(number, "");
        }
        /// <summary>
        /// Requires at least 14 digits, separators not counted, and a Luhn sum divisible by 10.
        /// </summary>
        public static bool IsValidCreditCardNumber(this string input)
        {
            // The null check and the digit count run first, so ParseDigits never receives empty
            // input from this path.
            return !string.IsNullOrEmpty(input) && input.Count(char.IsDigit) >= 14 && GetLuhnScore(input)%10 == 0;
        }

        public static bool IsValidZipCode(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Accepts exactly five digits, or letter-digit-letter, optional whitespace, then
            // digit-letter-digit, in either letter case.
            var zipCodeRegex = new Regex(@"^((\d{5})|([a-zA-Z]\d[a-zA-Z]\s?\d[a-zA-Z]\d))$");
            var match = zipCodeRegex.Match(input.Trim());

            return match.Success;
        }

        public static string FormatZipCode(this string input)
        {
            // Blank input is returned unchanged; otherwise letters are upper-cased and only space
            // characters are removed.
            return string.IsNullOrWhiteSpace(input) ? input : input.Trim().ToUpper().Replace(" ", string.Empty);
        }

        private static int GetLuhnScore(string cardNumber)
        {
            var digits = ParseDigits(cardNumber);
            var length = digits.Length;
            // Setting the doubling flag from the length's parity leaves the rightmost digit
            // undoubled and doubles every second digit moving left. Example: 79927398713 has 11
            // digits, so index 0 is not doubled. The doubled digits 9, 2, 3, 8, 1 give 9, 4, 6, 7,
            // 2, and with the others the total is 70.
            var odd = length%2 == 0;
            var sum = 0;
            for (var i = 0; i < length; i++)
            {
                var value = digits[i];
                if (odd)
                {
                    // Doubling and then subtracting 9 equals adding the two digits of the product;
                    // 8 gives 16, which becomes 7.
                    value <<= 1;
                    if (value > 9)
                        value -= 9;
                }

                sum += value;
                odd = !odd;
            }
            return sum;
        }

        private static byte[] ParseDigits(string number)
        {
            if (string.IsNullOrEmpty(number))
                throw new ArgumentNullException("number");
            
            var digits = TrimNumber(number);
            var result = new byte[digits.Length];
            for (var i = 0; i < digits.Length; i++)
                result[i] = byte.Parse(digits.Substring(i, 1));
            return result;
        }

        public static string FormatPhoneNumber(this string input)
        {
            // First, replace any non-Digits.
            var normalizedPhoneNumber = System.Text.RegularExpressions.Regex.Replace(input, @"\D", "");

            // Next, trim out any leading 1 number prefix.
            normalizedPhoneNumber = normalizedPhoneNumber.TrimStart('1');

            // TrimStart drops every leading 1, not just one. Up to three remaining digits are
            // returned without formatting.
            if (normalizedPhoneNumber.Length <= 3)
            {
                return normalizedPhoneNumber;
            }
            
            // Four to seven digits become a prefix, a dash and the rest; 5551234 gives 555-1234.
            if (normalizedPhoneNumber.Length <= 7)
            {
                return $"{normalizedPhoneNumber.Substring(0, 3)}-{normalizedPhoneNumber.Substring(3)}";
            }
            // Eight or more digits get an area code in parentheses, and anything past the tenth
            // digit stays attached at the end. Example: 1-555-123-4567 becomes (555) 123-4567.
            return $"({normalizedPhoneNumber.Substring(0, 3)}) {normalizedPhoneNumber.Substring(3, 3)}-{normalizedPhoneNumber.Substring(6)}";
        }

        public static string Right(this string s, int numChars)
        {
            if (string.IsNullOrEmpty(s) || numChars <= 0)
                return string.Empty;

            // A count larger than the string returns the whole string.
            return numChars > s.Length ? s : s.Substring(s.Length - numChars, numChars);
        }
        
        public static string Left(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // A negative maxLength is treated as its absolute value.
            maxLength = Math.Abs(maxLength);

            return (value.Length <= maxLength 
                ? value 
                : value.Substring(0, maxLength));
        }

        public static T ToEnum<T>(this string value, T defaultValue)
            where T : struct, IComparable, IFormattable
        {
            T result;
            // Parsing ignores case, and a numeric string parses even when it names no defined
            // member; any failure returns defaultValue.
            return Enum.TryParse(value, true, out result) ? result : defaultValue;
        }

        public static string CalculateSha256Hash(this string input)
        {
            var hasher = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(
                HashAlgorithm.Sha256);
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashedBytes = hasher.HashData(inputBytes);
            // The 32-byte SHA-256 digest of the UTF-8 bytes is returned as Base64, not as hex.
            return Convert.ToBase64String(hashedBytes);
        }

        public static string NullIfEmpty(this string input)
        {
            // Only null and the empty string become null; whitespace is kept as it is.
            return string.IsNullOrEmpty(input) ? null : input;
        }
    }
}
