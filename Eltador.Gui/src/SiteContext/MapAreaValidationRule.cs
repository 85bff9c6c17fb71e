/*
 * Classifies an area size as OK, too large or a performance warning. The static method can be
 * called directly, and the ValidationRule override wraps it so that a non-OK status becomes the
 * error content.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.SiteContext
{
    public class MapAreaValidationRule : System.Windows.Controls.ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            SiteContextAreaStatus status = Validate((Size) value);
            return status == SiteContextAreaStatus.OK ? ValidationResult.ValidResult : new ValidationResult(false, status);
        }

        public static SiteContextAreaStatus Validate(Size size)
        {
            if (size.Width > 10000 || size.Height > 10000)
            {
                return SiteContextAreaStatus.TooLarge;
            }

            // Only reached when both sides are at most 10000. For example, 6000 x 5000 is
            // 30,000,000, above the limit, so it gives a warning.
            if (size.Width * size.Height > 25000 * 1000)
            {
                return SiteContextAreaStatus.PerformanceWarning;
            }

            return SiteContextAreaStatus.OK;
        }
    }
}
