/*
 * Places sound source family instances in a Revit document, each carrying a sound file name in a
 * parameter. CreateSoundSource first gets the family symbol from GetOrLoadSoundSourceSymbol. That
 * method keeps one symbol per document and loads the family file, found through the path helper,
 * only when no valid cached symbol exists. The load commits its own SafeTransaction before the
 * placement transaction opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using static Eltador.Localization.Revit;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin.Auralization
{
	public class SoundSourceHelper
	{
		public const string SoundfilePropertyName = "Soundfile";
		public const float SoundSourceOffset = 2.0f;
		public const string FamilyName = "EltadorSoundsource";
		private readonly EltadorFamilyPathHelper _familyPathHelper;
		/// <summary>
		/// Keyed by document; an entry whose symbol is no longer valid is reloaded and overwritten.
		/// </summary>
		private readonly Dictionary<Document, FamilySymbol> _soundsourceSymbols = new Dictionary<Document, FamilySymbol>();

		public SoundSourceHelper(EltadorFamilyPathHelper familyPathHelper)
		{
			_familyPathHelper = familyPathHelper;
		}

		public void CreateSoundSource(Document doc, XYZ soundPos, Level lvl, string soundFileName)
		{
			var familySymbol = GetOrLoadSoundSourceSymbol(doc);

			using (var transaction = new SafeTransaction(doc, Commands_PlaceSound_UndoStep_Name))
			{
				FamilyInstance soundsourceInstance;
				// With a level, the instance is hosted on it and raised by SoundSourceOffset
				// through the level-offset parameter; without one, it sits at the given point.
				if (lvl is { })
				{
					soundsourceInstance = doc.Create.NewFamilyInstance(
						soundPos, familySymbol, lvl, lvl, StructuralType.NonStructural);
					soundsourceInstance.get_Parameter(BuiltInParameter.FAMILY_LEVEL_OFFSET_PARAM)
						.Set(SoundSourceOffset);
				}
				else
				{
					soundsourceInstance = doc.Create.NewFamilyInstance(
						soundPos, familySymbol, StructuralType.NonStructural);
				}

				// set the Soundfile property to the path of the selected file
				soundsourceInstance.ParametersMap[SoundfilePropertyName].Set(soundFileName);

				transaction.Commit();
			}
		}

		public FamilySymbol GetOrLoadSoundSourceSymbol(Document doc)
		{
			if (!doc.IsValidObject)
			{
				throw new InvalidOperationException(Sounds_DocumentInvalidError_Body);
			}

			if (_soundsourceSymbols.ContainsKey(doc) &&
				_soundsourceSymbols[doc].IsValidObject)
			{
				return _soundsourceSymbols[doc];
			}

			using (var transaction = new SafeTransaction(doc, Assets_ActivateFamily_Name))
			{
				if (!doc.IsModifiable)
				{
					throw new InvalidOperationException(Sounds_DocumentReadOnlyError_Body);
				}

				if (!_familyPathHelper.TryGetEltadorFamilyFilePath(FamilyName, out string soundsourceFamilyFile))
				{
					throw new FileNotFoundException(Sounds_FamilyNotFoundError_Body, soundsourceFamilyFile);
				}

				if (!doc.LoadFamilySymbol(soundsourceFamilyFile, FamilyName, new OverwriteLoadOptions(),
					out FamilySymbol soundsourceSymbol))
				{
					throw new Exception(string.Format(Sounds_LoadError_Body, soundsourceFamilyFile));
				}

				// Revit needs an active symbol before it can create instances of it, so activation
				// happens right after loading.
				if (!soundsourceSymbol.IsActive)
				{
					soundsourceSymbol.Activate();
				}

				_soundsourceSymbols[doc] = soundsourceSymbol;

				transaction.Commit();
				return _soundsourceSymbols[doc];
			}
		}
	}
}
