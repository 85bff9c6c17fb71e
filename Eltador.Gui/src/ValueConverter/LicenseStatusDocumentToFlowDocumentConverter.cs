/*
 * Renders a license status document as a WPF FlowDocument, placing every line in one paragraph as
 * a run colored by its block type. Convert gets each color from GetBrush, and ConvertBack returns
 * UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Eltador.BimTrack.Integration;

namespace Eltador.Gui.ValueConverter
{
    public class LicenseStatusDocumentToFlowDocumentConverter : IValueConverter
    {
        public LicenseStatusDocumentToFlowDocumentConverter() : base()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var licenseStatusDocument = value as LicenseStatusDocument;
            // Any value that is not a LicenseStatusDocument, including null, yields an empty
            // document instead of an error.
            if (licenseStatusDocument == null)
            {
                return new FlowDocument();
            }

            Paragraph paragraph = new Paragraph();
            foreach (var line in licenseStatusDocument)
            {
                // Runs are added with nothing between them, so any line breaks must come from the
                // line text itself.
                paragraph.Inlines.Add(new Run(line.Text) { Foreground = GetBrush(line.Type) });
            }

            var document = new FlowDocument();
            document.Blocks.Add(paragraph);
            return document;
        }

        private Brush GetBrush(LicenseStatusBlockType blockType)
        {
            switch (blockType)
            {
                case LicenseStatusBlockType.NoLicence:
                    return Brushes.Red;
                case LicenseStatusBlockType.Link:
                    return Brushes.Blue;
                case LicenseStatusBlockType.LicenseState:
                    return Brushes.Gray;
                case LicenseStatusBlockType.Normal:
                // Normal and any type not listed above fall back to black.
                default:
                    return Brushes.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding engine that no value is produced, so nothing is written
            // back to the source.
            return DependencyProperty.UnsetValue;
        }
    }


}
