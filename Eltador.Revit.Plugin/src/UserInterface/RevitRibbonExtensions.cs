using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitRibbonExtensions</c> encapsulates extensions for Revit's ribbon items.
/// </summary>
public static class RevitRibbonExtensions
{
   /// <summary>
   ///    This method uses Revit's theme to select and assign an image to the button.
   /// </summary>
   public static void SetImageAccordingToTheme( this PushButton pushButton, ThemedBitmapSource themedBitmapSource )
   {
      // The image is chosen once, for the theme active at this moment, and a later theme switch
      // does not refresh it.
      var bitmapSource = themedBitmapSource.GetBitmapSource( UIThemeManager.CurrentTheme );
      pushButton.LargeImage = bitmapSource;
      // The small icon is the large image scaled to half, so the themed source must be sized for
      // the large slot, for example 32 pixels giving 16.
      pushButton.Image = new TransformedBitmap( bitmapSource, new ScaleTransform( 0.5, 0.5 ) );
   }
}
