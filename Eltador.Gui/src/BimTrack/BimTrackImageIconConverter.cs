/*
 * Value converter that turns a BimTrackImage into an image URI for binding. It prefers the
 * thumbnail URL, then the full URL. It falls back to a packaged default icon when the value is not
 * a BimTrackImage or both URLs are null. Conversion runs one way only, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Eltador.BimTrack.Integration.DTOs;

namespace Eltador.Gui.BimTrack
{
    public class BimTrackImageIconConverter : IValueConverter
    {
        public static BimTrackImageIconConverter Instance { get; } = new BimTrackImageIconConverter();
        
        private static readonly Uri FallbackIcon = new Uri("pack://application:,,,/Eltador.Common.Gui;component/Resources/CollaborationIcons/bimtrack-default.png");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as BimTrackImage;
            return image?.ThumbnailUrl ?? image?.Url ?? FallbackIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
