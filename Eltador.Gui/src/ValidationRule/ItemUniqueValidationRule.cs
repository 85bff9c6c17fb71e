using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace Eltador.Gui.ValidationRule
{
    /// <summary>
    /// Fails when the proposed value equals one of <see cref="AllItems"/> under <see cref="EqualityComparer"/>
    /// (called as Equals(item, value)); the collection is read on every validation, so items added later count.
    /// </summary>
    public class ItemUniqueValidationRule : System.Windows.Controls.ValidationRule
    {
        public IEnumerable AllItems { get; set; }
        public IEqualityComparer EqualityComparer { get; set; }
        public string NotUniqueMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (AllItems == null)
            {
                return ValidationResult.ValidResult;
            }

            bool exists = AllItems.Cast<object>().Any(item => EqualityComparer?.Equals(item, value) ?? Equals(item, value));
            return exists ? new ValidationResult(false, NotUniqueMessage) : ValidationResult.ValidResult;
        }
    }
}
