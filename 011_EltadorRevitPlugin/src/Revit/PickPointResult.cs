/*
 * Holds the outcome of asking for a point: the point on success, otherwise a flag that tells a
 * cancel apart from any other failure.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin
{
   internal class PickPointResult
   {
      public bool Success { get; private set; }
      public bool Canceled { get; private set; }
      public XYZ Point { get; private set; }

      /// <summary>
      /// Private, so results come only from the three factories, each setting one flag combination.
      /// </summary>
      private PickPointResult()
      {
      }

      public static PickPointResult CreateSuccessfulResult(XYZ point)
      {
         return new PickPointResult{ Point = point, Success = true };
      }

      public static PickPointResult CreateCanceledResult()
      {
         return new PickPointResult{ Success = false, Canceled = true };
      }

      public static PickPointResult CreateFailedResult()
      {
         return new PickPointResult{ Success = false };
      }
   }
}
