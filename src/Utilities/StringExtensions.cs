using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace LandeTec.Utilities
{
    /// <summary>
    /// String extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Remove Emoji from text entry
        /// </summary>
        /// <returns>The text without emoji.</returns>
        /// <param name="text">Text.</param>
        public static string RemoveEmoji(this string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    // \p{C} also takes surrogate halves, zero-width joiners and variation
                    // selectors, so multi-part emoji leave no fragments. U+20E3 is the combining
                    // keycap mark.
                    text = Regex.Replace(text,
                        @"[\p{C}]|[\p{So}]|[\u20E3]", string.Empty);
                }
            }
            catch { return text; }
            return text;
        }

        /// <summary>
        /// Returns a new string in which all characters are converted to title case.
        /// See: https://msdn.microsoft.com/en-en/library/system.globalization.textinfo.totitlecase.aspx
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            // Passing false ignores user overrides to the culture settings.
            var cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.LCID, false);

            // Lowering first is needed because ToTitleCase leaves all-caps words as they are, so
            // "HELLO world" becomes "Hello World".
            return cultureInfo.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// Converts URL strings to a URL string by trimming leading and trailing spaces, and by verifying that the URL is an absolute URL.
        /// </summary>
        public static string ToValidUrlString(this string url)
        {
            var uri = new Uri(url.Trim());
            if (uri.IsAbsoluteUri)
                return uri.ToString();

            // The message quotes the untrimmed input.
            throw new InvalidDataException("String does not contain a valid absolute URL: " + url);
        }
    }
}
