/*
 * Turns identifiers such as enum names into readable sentence-case text. Underscores before
 * capitals become spaces, capitals that follow a letter are lowered, and the first character is
 * raised. The binding entry point maps null or empty input to an empty string. ConvertBack passes
 * the value back unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    public class CamelCaseConverter : IValueConverter
    {
        public static CamelCaseConverter Instance { get; } = new CamelCaseConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string valueString = value?.ToString();

            if (string.IsNullOrEmpty(valueString))
                return string.Empty;

            return Convert(valueString);
        }

        public static string Convert(string valueString)
        {
            // For example, "TOP_LEFT" becomes "TOP LEFT".
            string replaceUnderscoreWithSpace = Regex.Replace(valueString, "_([A-Z])", " $1");
            // The lookbehind checks the input of this step, so in "TOP LEFT" every capital after a
            // letter is lowered, giving "Top left". In "MyValue" the V follows a y, giving
            // "Myvalue".
            string split = Regex.Replace(replaceUnderscoreWithSpace, "((?<=[a-zA-Z])[A-Z])", (match) => match.Value.ToLower());

            // Only a direct caller passing "" gets here, and split[0] would throw on it.
            if (string.IsNullOrEmpty(split))
            {
                return string.Empty;
            }

            string myString = char.ToUpper(split[0]) + split.Substring(1);
            return myString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
