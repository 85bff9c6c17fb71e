using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using static Eltador.Localization.Revit;

// ReSharper disable once CheckNamespace
#pragma warning disable IDE0016 // Use 'throw' expression
#pragma warning disable IDE0019 // Use pattern matching
#pragma warning disable CC0021 // These are the obvious if-not-else statements
namespace MaterialConversion
{
    /// <summary>
    ///     Places sounds into a <see cref="Document"/>.
    /// </summary>
    public class SoundPlacer
    {
        /// <summary>
        ///     Used to get the path of the sound family file.
        /// </summary>
        private readonly AddinFileLocator m_addinFileLocator;

        /// <summary>
        ///     The name of the sound family.
        /// </summary>
        public const string SoundFamilyName = "Soundfile";

        /// <summary>
        ///     The default distance of a placed sound.
        /// </summary>
        public const float DefaultSoundDistance = 2f;

        /// <summary>
        ///     The name of the sound source family.
        /// </summary>
        public const string SoundSourceFamilyName = "EltadorSoundsource";

        /// <summary>
        ///     Cache the sound family symbol per document.
        /// </summary>
        private readonly Dictionary<Document, FamilySymbol> m_sdkSoundSymbolTable =
            new Dictionary<Document, FamilySymbol>();

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="addinFileLocator">Used to get the path of the sound family file.</param>
        public SoundPlacer(AddinFileLocator addinFileLocator)
        {
            // The locator is only used when a document has no valid cached symbol yet.
            m_addinFileLocator = addinFileLocator;
        }

        /// <summary>
        ///     Places a sound into a <see cref="Document"/>.
        /// </summary>
        /// <param name="sdkDocument">The <see cref="Document"/> to place the sound into.</param>
        /// <param name="sdkLocation">The <see cref="XYZ"/> location to place the sound at.</param>
        /// <param name="sdkLevel">An optional <see cref="Level"/> on which the sound is placed.</param>
        /// <param name="hostFileName">The name of the file used by the placed sound instance.</param>
        public void PlaceSound(Document sdkDocument, XYZ sdkLocation, Level sdkLevel, string hostFileName)
        {
            // Get the sound symbol for the target document
            var sdkSoundSymbol = GetSoundSymbol(sdkDocument);

            // Place the sound
            using (var transaction = new TransactionScope(sdkDocument, Commands_PlaceSound_UndoStep_Name))
            {
                // Always set the host file name afterwards to indicate the file used
                FamilyInstance sdkSoundInstance;
                // A null level places the instance freely in the document, and then no elevation
                // offset is applied.
                if (null != sdkLevel)
                {
                    // Place on level
                    sdkSoundInstance =
                        sdkDocument.Create.NewFamilyInstance(sdkLocation, sdkSoundSymbol, (Element) sdkLevel,
                            sdkLevel, StructuralType.NonStructural);

                    // Lift the sound above the level by the default distance
                    sdkSoundInstance.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM)
                        .Set(DefaultSoundDistance);
                }
                else
                {
                    // Place in document
                    sdkSoundInstance =
                        sdkDocument.Create.NewFamilyInstance(sdkLocation, sdkSoundSymbol,
                            StructuralType.NonStructural);
                }

                // Set the file name
                sdkSoundInstance.ParametersMap[StringResources.ReadString(14652)].Set(hostFileName);

                // Commit the transaction
                transaction.Commit();
            }
        }

        /// <summary>
        ///     Returns an already loaded sound symbol or loads it from disk if it's not loaded for the specified document.
        /// </summary>
        /// <param name="sdkDocument">The <see cref="Document"/> the sound symbol belongs to.</param>
        /// <returns>
        ///     The existing or newly loaded sound <see cref="FamilySymbol"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        ///     <paramref name="sdkDocument"/> is invalid or not modifiable.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        ///     The <see cref="FamilySymbol"/> family file could not be found.
        /// </exception>
        /// <exception cref="Exception">Failed to load the <see cref="FamilySymbol"/> family.</exception>
        public FamilySymbol GetSoundSymbol(Document sdkDocument)
        {
            // Ensure our document is valid
            if (!sdkDocument.IsValidObject)
            {
                // Checked before the cache lookup, because a closed document may still be a key in
                // the table.
                throw new InvalidOperationException(Sounds_DocumentInvalidError_Body);
            }

            // Check if the symbol was already loaded for this document
            if (m_sdkSoundSymbolTable.ContainsKey(sdkDocument) && m_sdkSoundSymbolTable.ContainsKey(sdkDocument) &&
                m_sdkSoundSymbolTable[sdkDocument].IsValidObject)
            {
                // A cached symbol is reused only while it is still valid; a deleted or purged
                // symbol falls through and the family is loaded again, overwriting the entry.
                return m_sdkSoundSymbolTable[sdkDocument];
            }

            // Start undoable task
            using (var transaction = new TransactionScope(sdkDocument, Assets_ActivateFamily_Name))
            {
                // Check if the document is actually modifiable
                if (!sdkDocument.IsModifiable)
                {
                    // The check runs inside the transaction scope, so a read-only document throws
                    // here and the scope is disposed without a commit.
                    throw new InvalidOperationException(Sounds_DocumentReadOnlyError_Body);
                }

                // Retrieve family path
                if (!m_addinFileLocator.TryGetAddinPath(StringResources.ReadString(5670), out var strFamilyPath))
                {
                    // When the lookup fails, the reported path is whatever the locator returned
                    // through its out parameter.
                    throw new FileNotFoundException(Sounds_FamilyNotFoundError_Body, strFamilyPath);
                }

                // Load it
                if (sdkDocument.LoadFamilySymbol(strFamilyPath, StringResources.ReadString(5670),
                    new FamilyLoadOptions(), out var sdkSoundSymbol))
                {
                    // Activate it
                    if (!sdkSoundSymbol.IsActive)
                    {
                        // A symbol has to be active before instances of it can be created, and
                        // activation must happen inside the open transaction.
                        sdkSoundSymbol.Activate();
                    }

                    // Cache it in an internal dictionary
                    m_sdkSoundSymbolTable[sdkDocument] = sdkSoundSymbol;
                }
                else
                {
                    // Failure throws before the commit, so the table keeps no entry for this
                    // document and the next call tries to load again.
                    throw new Exception(string.Format(Sounds_LoadError_Body, strFamilyPath));
                }

                // Commit
                transaction.Commit();
                // The symbol is returned from the table after the commit, so callers only get a
                // symbol whose load was committed.
                return m_sdkSoundSymbolTable[sdkDocument];
            }
        }
    }
}
