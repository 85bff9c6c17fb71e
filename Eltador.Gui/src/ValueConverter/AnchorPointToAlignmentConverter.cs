/*
 * Maps a nine-position AnchorPoint onto WPF alignments by splitting it into a column (left,
 * center, right) and a row (top, center, bottom). The binding's target type picks which axis
 * Convert returns, so one converter serves both HorizontalAlignment and VerticalAlignment
 * bindings. The conversion only runs one way: ConvertBack throws.
 */
using Eltador.BasicTypes;
using System;
using System.Windows;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    public class AnchorPointToAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance that bindings can reuse, since the converter keeps no state.
        /// </summary>
        public static AnchorPointToAlignmentConverter Instance { get; } = new AnchorPointToAlignmentConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if value is null or of any type other than AnchorPoint.
            AnchorPoint anchorPoint = (AnchorPoint)value;

            if (targetType == typeof(VerticalAlignment))
            {
                return ConvertToVertical(anchorPoint);
            }
            else if (targetType == typeof(HorizontalAlignment))
            {
                return ConvertToHorizontal(anchorPoint);
            }
            else
            {
                // Any other target type, such as string or object, is rejected.
                throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the column counts here, so TOP_RIGHT, CENTER_RIGHT and BOTTOM_RIGHT all give Right.
        /// Values outside the nine named members, such as an integer cast to AnchorPoint, reach the
        /// default case and throw.
        /// </summary>
        public static HorizontalAlignment ConvertToHorizontal(AnchorPoint value)
        {
            switch (value)
            {
                case AnchorPoint.TOP_LEFT:
                case AnchorPoint.CENTER_LEFT:
                case AnchorPoint.BOTTOM_LEFT:
                    return HorizontalAlignment.Left;
                case AnchorPoint.TOP_CENTER:
                case AnchorPoint.CENTER_CENTER:
                case AnchorPoint.BOTTOM_CENTER:
                    return HorizontalAlignment.Center;
                case AnchorPoint.TOP_RIGHT:
                case AnchorPoint.CENTER_RIGHT:
                case AnchorPoint.BOTTOM_RIGHT:
                    return HorizontalAlignment.Right;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only the row counts here, so BOTTOM_LEFT gives Bottom. Unnamed values throw, as in
        /// ConvertToHorizontal.
        /// </summary>
        public static VerticalAlignment ConvertToVertical(AnchorPoint value)
        {
            switch (value)
            {
                case AnchorPoint.TOP_CENTER:
                case AnchorPoint.TOP_LEFT:
                case AnchorPoint.TOP_RIGHT:
                    return VerticalAlignment.Top;
                case AnchorPoint.CENTER_LEFT:
                case AnchorPoint.CENTER_CENTER:
                case AnchorPoint.CENTER_RIGHT:
                    return VerticalAlignment.Center;
                case AnchorPoint.BOTTOM_CENTER:
                case AnchorPoint.BOTTOM_LEFT:
                case AnchorPoint.BOTTOM_RIGHT:
                    return VerticalAlignment.Bottom;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
