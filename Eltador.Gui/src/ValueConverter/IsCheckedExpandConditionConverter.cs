/*
 * Combines a check state with an ExpandCondition to give a Visibility. A section can then be shown
 * always, only when checked, or only when unchecked.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Eltador.Gui.Settings;
using JetBrains.Annotations;

namespace Eltador.Gui.ValueConverter
{
    public class IsCheckedExpandConditionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding order must be the bool first, then the ExpandCondition. The casts throw
            // when either value is missing or of another type, such as
            // DependencyProperty.UnsetValue.
            bool isChecked = (bool)values[0];
            ExpandCondition expandCondition = (ExpandCondition)values[1];

            switch (expandCondition)
            {
                case ExpandCondition.Always:
                    return Visibility.Visible;
                case ExpandCondition.WhenChecked:
                    return isChecked ? Visibility.Visible : Visibility.Collapsed;
                case ExpandCondition.WhenUnchecked:
                    return isChecked ? Visibility.Collapsed : Visibility.Visible;
                // Any ExpandCondition value not listed above leaves the content visible.
                default:
                    return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue for every target means no source property gets updated.
            return Array.ConvertAll(targetTypes, (_) => DependencyProperty.UnsetValue);
        }
    }
}
