/*
 * Gets and sets the application's current culture as a CultureInfo.
 */
using System.Globalization;

namespace jalriRel.Localization
{
    public interface ILocalize
    {
        System.Globalization.CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
