/*
 * Places sound-source family instances in a Revit document and keeps one loaded family symbol per
 * document. CreateSoundSource first gets the symbol through GetOrLoadSoundSourceSymbol. That
 * method returns a cached symbol that is still valid, or else loads the family file in its own
 * transaction, activates the symbol and caches it. The instance is then created in a separate
 * transaction and its sound-file parameter is set. The symbol is fetched before the placement
 * transaction opens, so the two transactions never overlap.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Eltador.Async;
using System.IO;

namespace Eltador.Revit.Plugin.Sounds
{
    public class SoundSourceHelper
    {
        private readonly EltadorFamilyPathHelper _familyPathHelper;

        /// <summary>
        /// Cache of the activated sound-source symbol per document. An entry is overwritten when
        /// its symbol is no longer a valid object.
        /// </summary>
        private readonly Dictionary<Document, FamilySymbol> _soundsourceSymbols =
            new Dictionary<Document, FamilySymbol>();

        /// <summary>
        /// Same parameter name that SoundParser reads, so a file name written here is what the
        /// export later resolves.
        /// </summary>
        public const string SoundfilePropertyName = "Soundfile";
        public const float SoundSourceOffset = 2f;
        public const string FamilyName = "EltadorSoundsource";

        public SoundSourceHelper(EltadorFamilyPathHelper familyPathHelper)
        {
            _familyPathHelper = familyPathHelper;
        }

        public void CreateSoundSource(Document doc, XYZ soundPos, Level lvl, string soundFileName)
        {
            var sourceSymbol = GetOrLoadSoundSourceSymbol(doc);

            using (var transaction = new SafeTransaction(doc, Localization.Revit.Commands_PlaceSound_UndoStep_Name))
            {
                FamilyInstance sourceinstance;
                // With a level, the instance is tied to that level and its elevation parameter is
                // set to 2.0 in Revit's internal length units. Without a level, it is placed at
                // the point alone and no elevation is set.
                if ( lvl != null ) 
                {
                    sourceinstance = doc.Create.NewFamilyInstance(soundPos, sourceSymbol, lvl, lvl, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    sourceinstance.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(2.0);
                } 
                else
                {
                    sourceinstance = doc.Create.NewFamilyInstance(soundPos, sourceSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                }

                // Stores the sound file name on the new instance; the commit below makes both the
                // instance and this value part of one undo step.
                sourceinstance.ParametersMap[SoundfilePropertyName].Set(soundFileName);

                transaction.Commit();
            }
        }

        public FamilySymbol GetOrLoadSoundSourceSymbol(Document doc)
        {
            // Checked first, so a closed or invalid document fails with a localized message
            // instead of reaching the cache or a transaction.
            if (!doc.IsValidObject)
            {
                throw new InvalidOperationException(Localization.Revit.Sounds_DocumentInvalidError_Body);
            }

            // A cached symbol is reused only while it is still valid. Once it is invalid, the code
            // below loads the family again and replaces the entry.
            if (_soundsourceSymbols.ContainsKey(doc) && _soundsourceSymbols[doc].IsValidObject)
            {
                return _soundsourceSymbols[doc];
            }

            using (var transaction = new SafeTransaction(doc, Localization.Revit.Assets_ActivateFamily_Name))
            {
                // Throwing here leaves the using block before Commit, so the transaction is
                // disposed without changes.
                if (!doc.IsModifiable)
                {
                    throw new InvalidOperationException(Localization.Revit.Sounds_DocumentReadOnlyError_Body);
                }

                // When the family file cannot be found, the exception carries whatever path the
                // helper returned.
                if (!_familyPathHelper.TryGetEltadorFamilyFilePath(FamilyName, out var sourcesymbolpath))
                {
                    throw new FileNotFoundException(Localization.Revit.Sounds_FamilyNotFoundError_Body, sourcesymbolpath);
                }

                // OverwriteLoadOptions lets this reload the family even if it is already in the
                // document, for example after the cached symbol became invalid. An unchanged family
                // that is already loaded is not loaded again, so its symbol is looked up instead.
                if (doc.LoadFamilySymbol(sourcesymbolpath, FamilyName, new OverwriteLoadOptions(),
                    out var loadedSoundSourceSymbol) ||
                    (loadedSoundSourceSymbol = FindLoadedSoundSourceSymbol(doc, sourcesymbolpath)) != null)
                {
                    // The symbol is activated before it is cached, so later NewFamilyInstance
                    // calls receive an active symbol.
                    if (!loadedSoundSourceSymbol.IsActive)
                    {
                        loadedSoundSourceSymbol.Activate();
                    }

                    _soundsourceSymbols[doc] = loadedSoundSourceSymbol;
                }
                else
                {
                    // Reached only when loading failed and no matching symbol is already in the
                    // document.
                    throw new Exception(string.Format(Localization.Revit.Sounds_LoadError_Body, sourcesymbolpath));
                }

                // The commit keeps the load and activation; the returned value is the one just
                // cached.
                transaction.Commit();

                return _soundsourceSymbols[doc];
            }
        }

        /// <summary>
        /// Returns the first FamilySymbol whose type name equals FamilyName and whose family name
        /// equals the file name without its extension, or null. For example, a path ending in
        /// EltadorSoundsource.rfa matches family "EltadorSoundsource".
        /// </summary>
        private static FamilySymbol FindLoadedSoundSourceSymbol(Document doc, string sourcesymbolpath)
        {
            var familyName = Path.GetFileNameWithoutExtension(sourcesymbolpath);
            foreach (var element in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)))
            {
                if (element is FamilySymbol symbol && symbol.Name == FamilyName && symbol.Family.Name == familyName)
                {
                    return symbol;
                }
            }

            return null;
        }
    }
}
