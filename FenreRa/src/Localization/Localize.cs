using System.Globalization;
using System.Threading;
using Java.Util;
using jalriRel.Localization;

namespace FenreRa.Localization
{
    public class Localize : ILocalize
    {
        /// <summary>
        /// Sets both the formatting culture and the resource culture, and only for the calling
        /// thread.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            // Android reports locales like de_DE, while .NET expects de-DE.
            var androidLocale = Locale.Default.ToString().Replace("_", "-"); // Android uses en_US instead of en-US

            try
            {
                return new CultureInfo(androidLocale);
            }
            catch (CultureNotFoundException)
            {
                // fallback to first characters, in case of a fallback language was needed(e.g.de_DE not supported, but language "de")
                try
                {
                    // Retries with the language code alone when the full region code is rejected.
                    return new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(androidLocale)));
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en-US"); // return US - english if no locale matches
                }
            }
        }

        private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

            // Only gsw is remapped; every other language code passes through unchanged.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
            }

            return netLanguage;
        }
    }
}
