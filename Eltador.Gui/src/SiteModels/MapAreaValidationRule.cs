/*
 * Checks a map area size and maps it to a status: TooLarge when either side exceeds 10,000,
 * PerformanceWarning when the area exceeds 25,000,000, and OK otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.SiteModels
{
    public class MapAreaValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var status = Validate((Size) value);
            // Any status other than OK becomes the error content of a failed result.
            return status == SiteModelAreaStatus.OK ? ValidationResult.ValidResult : new ValidationResult(false, status);
        }

        public static SiteModelAreaStatus Validate(Size size)
        {
            if (size.Width > 10000d || size.Height > 10000d)
            {
                return SiteModelAreaStatus.TooLarge;
            }

            // Checked after the side limit, so 12000×100 is TooLarge, 6000×5000 warns, and exactly
            // 5000×5000 is OK.
            if (size.Width * size.Height > 25000000d)
            {
                return SiteModelAreaStatus.PerformanceWarning;
            }

            return SiteModelAreaStatus.OK;
        }
    }
}
