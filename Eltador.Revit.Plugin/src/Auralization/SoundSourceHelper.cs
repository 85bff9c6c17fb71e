/*
 * Places sound-source family instances in a Revit document. CreateSoundSource first gets the
 * sound-source FamilySymbol from GetOrLoadSoundSourceSymbol. That method runs its own transaction
 * to load and activate the family whenever the per-document cache has no valid symbol.
 * CreateSoundSource then opens a separate transaction to create the instance and write the sound
 * file name into its parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin.Auralization
{
   public class SoundSourceHelper
   {
      private readonly EltadorFamilyPathHelper _familyPathHelper;
      public const string SoundfilePropertyName = "Soundfile";
      /// <summary>
      /// Height above the level, in Revit internal length units (feet), that is given to instances
      /// placed on a level.
      /// </summary>
      public const float SoundSourceOffset = 2;
      public const string FamilyName = "EltadorSoundsource";

      /// <summary>
      /// Holds one symbol per document. An entry is loaded again once the cached symbol is no
      /// longer a valid Revit object.
      /// </summary>
      private readonly Dictionary<Document, FamilySymbol> _soundsourceSymbols = new Dictionary<Document, FamilySymbol>();

      public SoundSourceHelper(EltadorFamilyPathHelper familyPathHelper)
      {
         _familyPathHelper = familyPathHelper;
      }

      public void CreateSoundSource(Document doc, XYZ soundPos, Level lvl, string soundFileName)
      {
         var symbol = GetOrLoadSoundSourceSymbol(doc);


         using (var transaction = new SafeTransaction(doc, Eltador.Localization.Revit.Commands_PlaceSound_UndoStep_Name))
         {
            FamilyInstance instance;
            // Without a level, the instance is placed only at the point and no elevation offset is
            // applied.
            if (lvl != null)
            {
               instance = doc.Create.NewFamilyInstance(soundPos, symbol, lvl, lvl, StructuralType.NonStructural);

               instance.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM)
                       .Set((double)SoundSourceOffset);
            }
            else
            {
               instance = doc.Create.NewFamilyInstance(soundPos, symbol, StructuralType.NonStructural);
            }

            // The loaded family must define a parameter named Soundfile for this lookup.
            instance.ParametersMap[SoundfilePropertyName].Set(soundFileName);
            transaction.Commit();
         }
      }

      public FamilySymbol GetOrLoadSoundSourceSymbol(Document doc)
      {
         if (!doc.IsValidObject)
         {
            throw new InvalidOperationException(Eltador.Localization.Revit.Sounds_DocumentInvalidError_Body);
         }

         if (!_soundsourceSymbols.ContainsKey(doc) || _soundsourceSymbols.ContainsKey(doc) && !_soundsourceSymbols[doc].IsValidObject)
         {
            using (var t = new SafeTransaction(doc, Eltador.Localization.Revit.Assets_ActivateFamily_Name))
            {
               // Throwing here skips Commit and leaves the cache unchanged.
               if (!doc.IsModifiable)
               {
                  throw new InvalidOperationException(
                     Eltador.Localization.Revit.Sounds_DocumentReadOnlyError_Body);
               }

               if (!_familyPathHelper.TryGetEltadorFamilyFilePath(FamilyName, out string path))
               {
                  throw new FileNotFoundException(Eltador.Localization.Revit.Sounds_FamilyNotFoundError_Body, path);
               }

               if (doc.LoadFamilySymbol(path, FamilyName, new OverwriteLoadOptions(), out FamilySymbol fs))
               {
                  // Revit requires a symbol to be active before NewFamilyInstance can place it.
                  if (!fs.IsActive)
                  {
                     fs.Activate();
                  }

                  _soundsourceSymbols[doc] = fs;
               }
               else
               {
                  throw new Exception(string.Format(Eltador.Localization.Revit.Sounds_LoadError_Body, path));
               }

               t.Commit();
               return _soundsourceSymbols[doc];
            }
         }

         return _soundsourceSymbols[doc];
      }
   }
}
