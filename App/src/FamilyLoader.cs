/*
 * Loads a family symbol into a Revit document from the cached family file and places instances of
 * it, each tagged with the configured sound-file path. LoadFamilySymbol keeps one symbol per
 * document and reloads it inside its own transaction when none is stored or the stored one is no
 * longer valid. PlaceFamilyInstance calls it first, then opens a second transaction to create the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Eltador.Common.ComponentManager;
using Eltador.Common.ComponentModel;
using Eltador.Common.Extensions;
using Eltador.Common.Services;

namespace App
{
	public class FamilyLoader
	{
		private readonly ConfigReader configReader;

		private readonly FamilyFileLocator familyFileLocator;

		public const string SoundFamilyName = "Soundfile";

		public const float DefaultScale = 2f;

		/// <summary>
		/// Entries are overwritten, never removed; a stale symbol is detected through IsValidObject
		/// on the next request.
		/// </summary>
		private readonly Dictionary<Document, FamilySymbol> loadedSymbols = new Dictionary<Document, FamilySymbol>();

		public FamilyLoader(ConfigReader configReader, FamilyFileLocator familyFileLocator)
		{
			this.configReader = configReader;
			this.familyFileLocator = familyFileLocator;
		}

		public static string FamilyName
		{
			get
			{
				return EmbeddedStrings.GetString(3587);
			}
		}

		private static readonly string[] validFamilyNames = new string[]
		{
			EmbeddedStrings.GetString(3587)
		};

		public static string[] ValidFamilyNames
		{
			get
			{
				return FamilyLoader.validFamilyNames;
			}
		}

		public void PlaceFamilyInstance(Document document, XYZ location, Level level)
		{
			FamilySymbol familySymbol = this.LoadFamilySymbol(document);
			string text = this.configReader.GetSoundFilePath(null);
			// With no sound-file path configured nothing is placed, although the family has
			// already been loaded by the call above.
			if (!String.IsNullOrEmpty(text))
			{
				using (RevitTransaction transaction = new RevitTransaction(document, EmbeddedStrings.GetString(3624)))
				{
					FamilyInstance familyInstance;
					// With a level, the level is passed as both host and level and the elevation
					// parameter is set to 2.0. Without a level, the overload taking only a
					// location is used.
					if (level != null)
					{
						familyInstance = document.Create.NewFamilyInstance(location, familySymbol, level, level, StructuralType.NonStructural);
						bool flag = familyInstance.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(2.0);
					}
					else
					{
						familyInstance = document.Create.NewFamilyInstance(location, familySymbol, StructuralType.NonStructural);
					}
					bool flag2 = familyInstance.ParametersMap[EmbeddedStrings.GetString(3689)].Set(text);
					transaction.Commit();
				}
			}
		}

		public FamilySymbol LoadFamilySymbol(Document document)
		{
			if (!document.IsValidObject)
			{
				throw new Exception(EmbeddedStrings.GetString(3708));
			}
			// A document with no entry, or whose cached symbol is no longer valid, goes through a
			// fresh load.
			if (!this.loadedSymbols.ContainsKey(document) || this.loadedSymbols.ContainsKey(document) && !this.loadedSymbols[document].IsValidObject)
			{
				using (RevitTransaction transaction = new RevitTransaction(document, EmbeddedStrings.GetString(3817)))
				{
					if (!document.IsModifiable)
					{
						throw new Exception(EmbeddedStrings.GetString(3854));
					}
					string text;
					if (!this.familyFileLocator.FindFamilyFile(FamilyLoader.FamilyName, out text))
					{
						// The path that was tried is passed as the exception's file name.
						throw new FileNotFoundException(EmbeddedStrings.GetString(3973), text);
					}
                    if (document.LoadFamilySymbol(text, FamilyLoader.FamilyName, new FamilyLoadOptions(), out var familySymbol))
                    {
						if (!familySymbol.IsActive)
						{
							// The symbol is activated here, so later placements can use the cached
							// symbol directly.
							familySymbol.Activate();
						}
						this.loadedSymbols[document] = familySymbol;
					}
					else
					{
						throw new Exception(EmbeddedStrings.GetString(4042) + text);
					}
					// The commit comes only after the symbol is cached; any throw above leaves the
					// using block without committing.
					transaction.Commit();
					return this.loadedSymbols[document];
				}
			}
			return this.loadedSymbols[document];
		}
	}
}
