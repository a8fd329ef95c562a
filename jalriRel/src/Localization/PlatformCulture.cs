/*
 * Normalizes a locale identifier by turning underscores into dashes, then splits it at the first
 * dash. For example, "de_CH" gives "de-CH", language "de" and locale "CH", while "fr" gives an
 * empty locale. Null or empty input throws ArgumentException.
 */
using System;

namespace jalriRel.Localization
{
    /// <summary>
    /// A platform locale string such as "de-CH" (or "de_CH"), split into its language and locale
    /// parts.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (String.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            }

            PlatformString = platformCultureString.Replace("_", "-");
            var dashIndex = PlatformString.IndexOf("-", StringComparison.Ordinal);
            // Requiring dashIndex above 0 keeps a leading dash from splitting. Later dashes stay
            // in the locale: "zh-Hant-TW" gives "Hant-TW".
            if (dashIndex > 0)
            {
                LanguageCode = PlatformString.Substring(0, dashIndex);
                LocaleCode = PlatformString.Substring(dashIndex + 1);
            }
            else
            {
                LanguageCode = PlatformString;
                LocaleCode = "";
            }
        }

        public string PlatformString { get; private set; }
        public string LanguageCode { get; private set; }
        public string LocaleCode { get; private set; }

        public override string ToString()
        {
            return PlatformString;
        }
    }
}
