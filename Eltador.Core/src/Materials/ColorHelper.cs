/*
 * Mixes two colors linearly per RGB channel into an opaque color; for example, R 200 over 100 at
 * amount 0.25 gives 125.
 */
using System.Windows.Media;

namespace Eltador.Materials
{
   public static class ColorHelper
   {
      public static Color Blend(Color color, Color backColor, double amount)
      {
         var r = color.R * amount + backColor.R * (1 - amount);
         var g = color.G * amount + backColor.G * (1 - amount);
         var b = color.B * amount + backColor.B * (1 - amount);
         return Color.FromRgb((byte)r, (byte)g, (byte)b);
      }
   }
}
