/*
 * Looks up a culture by name without letting a failure escape: any exception from the lookup
 * yields false and a null culture.
 */
using System.Globalization;

namespace Eltador.SiteContext.Extensions
{
    public static class CultureInfoHelper
    {
        public static bool TryGetCultureInfo(string name, out CultureInfo? cultureInfo)
        {
            try
            {
                cultureInfo = CultureInfo.GetCultureInfo(name);
                return true;
            }
            catch (Exception e)
            {
            }

            cultureInfo = null;
            return false;
        }
    }
}
