/*
 * Validation rule that rejects blank names locally, then has NativeViewEditor check the name
 * asynchronously and waits for that check, returning its error message when the name is invalid.
 */
using System.Globalization;
using System.Windows.Controls;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Threading;
using Eltador.ViewManagement;

namespace Eltador.Gui.ValidationRule
{
    public class ValidNativeViewNameValidationRule : System.Windows.Controls.ValidationRule
    {
        public INativeViewEditor NativeViewEditor { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The cast throws if the bound value is not a string or null.
            var nameToBeValidated = (string)value;

            if (string.IsNullOrWhiteSpace(nameToBeValidated))
            {
                return new ValidationResult(false, Miscellaneous.Generic_NoName_Error);
            }
            
            var validationTask = this.NativeViewEditor.ValidateViewNameAsync(nameToBeValidated);
            // Validate must return synchronously, so the task is run to completion here before
            // Result is read; NativeViewEditor must be set beforehand.
            validationTask.RunCurrentDispatcherUntilTaskCompletes();

            if (!validationTask.Result.IsNameValid)
            {
                return new ValidationResult(false, validationTask.Result.ErrorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
