using System;
using System.Text;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RibbonTextFormatter</c> encapsulates helper functions for string handling in ribbon components.
/// </summary>
public static class RibbonTextFormatter
{
   /// <summary>
   ///    This method splits the given text at specific points in the string to ensure that not breaking
   ///    characters are used to assemble new lines after a certain wrapLength limit has been breached.
   /// </summary>
   public static string WrapText( string text, int wrapLength )
   {
      // Text at or under the limit is returned unchanged, keeping any repeated spaces.
      if( text.Length <= wrapLength )
      {
         return text;
      }

      var sb = new StringBuilder();
      // Splits on single spaces and drops empty entries, so runs of spaces collapse into one.
      var words = text.Split( new[] { " " }, StringSplitOptions.RemoveEmptyEntries );
      var charLength = 0;
      for( var index = 0; index < words.Length; index++ )
      {
         var word = words[ index ];

         if( index > 0 )
         {
            // The joining space counts toward the line length; with limit 10, "abcd" followed by
            // "efghij" gives 4+1+6=11 and starts a new line.
            if( charLength + 1 + word.Length > wrapLength )
            {
               sb.Append( "\n" );
               charLength = 0;
            }
            else
            {
               sb.Append( " " );
               ++charLength;
            }
         }

         // A single word longer than the limit still stays on one line.
         sb.Append( word );
         charLength += word.Length;
      }

      return sb.ToString();
   }

   /// <summary>
   ///    This method limits the given text to 30 characters and adds "..." as an ending.
   ///    The limit of 30 characters is chosen, so that the text is displayed fully be default and the trim get applied via
   ///    scaling.
   ///    Small string parts (e.g. install id) or windows scaling could lead to cropping.
   ///    this is also the reason why the limit has been selected.
   /// </summary>
   public static string TrimRibbonText( string text )
   {
      return TrimText( text, 30 );
   }

   /// <summary>
   ///    This method limits the given text to 40 characters and adds "..." as an ending.
   /// </summary>
   /// <returns>A trimmed string based on defined limit</returns>
   public static string TrimButtonText( string text )
   {
      return TrimText( text, 40 );
   }

   private static string TrimText( string text, int trimLength )
   {
      if( text.Length <= trimLength )
      {
         return text;
      }

      // Keeps trimLength-3 characters plus the ellipsis, so a 45-character text at limit 40
      // becomes 37 characters and "...", 40 in total.
      return text.Substring( 0, trimLength - 3 ) + "...";
   }

   /// <summary>
   ///    This method substitutes certain characters that cause layout issues, as they are used for rendering new lines in the
   ///    context of the scaling.
   /// </summary>
   public static string CleanUpRibbonText( string text )
   {
      // Every '%' is replaced with '_', whatever its position in the text.
      return text.Replace( '%', '_' );
   }
}
