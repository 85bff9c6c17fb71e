/*
 * Resolves placement settings (display text, whether to fit a bounding box, whether to rotate
 * randomly) for content ids. On first use it pulls id records from a native API and reads three
 * XML files under the cache root: per-category settings, per-id mappings that inherit from their
 * category, and a category catalog whose subcategory links are flattened into one model-file list
 * per category. ResolveEntry then tries the per-id mapping, the record's category, and keyword
 * fallbacks in that order. When the chosen text starts with the category prefix, one model file
 * from that category is picked with a seed derived from the id.
 */
namespace App
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml.Serialization;
	using System.IO;
	using System.Linq;
	using System.Text;
	
	public class PageCache {
		readonly IApiProvider contentApi;
		readonly CacheSettings cacheSettings;
		readonly PackageLocator packageLocator;
		readonly ILogger2 logger;
		/// <summary>
		/// Keyed by the mapping's Guid; each value already carries the category defaults and any
		/// path resolved by the package locator.
		/// </summary>
		Dictionary<string, PlacementSettings> rpcSettings;
		Dictionary<string, PlacementSettings> categorySettings;
		/// <summary>
		/// Id records from the native API. Load assigns this first, and EnsureLoaded treats it as
		/// the loaded flag.
		/// </summary>
		Dictionary<string, LightFileRecord> rpcRecords;

		const int MaxCategoryDepth = 4;

		/// <summary>
		/// Category name to the flattened list of model files from that category and its
		/// subcategories, filled at the end of Load.
		/// </summary>
		readonly Dictionary<string, List<string>> categoryModelFiles = new Dictionary<string, List<string>>();

		public PageCache(IApiProvider contentWebApi, CacheSettings filesManager, PackageLocator material2DRepositoryManager, ILogger2 logUtil) {
			contentApi = contentWebApi;
			cacheSettings = filesManager;
			packageLocator = material2DRepositoryManager;
			logger = logUtil;
		}

		static readonly XmlSerializer rpcMappingSerializer = new XmlSerializer(typeof(RpcMappingFile));
		static readonly XmlSerializer categoryMappingSerializer = new XmlSerializer(typeof(CategoryMappingFile));
		static readonly XmlSerializer categoryCatalogSerializer = new XmlSerializer(typeof(CategoryCatalog));

		static readonly PlacementSettings emptySettings = new PlacementSettings();
		/// <summary>
		/// The two fallback presets differ only in text and in both flags: one disables fitting and
		/// rotation, the other enables both.
		/// </summary>
		static readonly PlacementSettings fixedSettings = new PlacementSettings { DisplayText = EmbeddedStrings.GetString(6343), FitAabb = false, RandomRotation = false };
		static readonly PlacementSettings rotatedSettings = new PlacementSettings { DisplayText = EmbeddedStrings.GetString(6372), FitAabb = true, RandomRotation = true };
		static string categoryPrefix = EmbeddedStrings.GetString(6397);

		void EnsureLoaded() {
			if (rpcRecords == null) {
				using (logger.TimeScope(EmbeddedStrings.GetString(5786), EmbeddedStrings.GetString(5841))) {
					Load();
				}
			}
		}

		/// <summary>
		/// The category settings must be built before the per-id loop, because each mapping
		/// inherits from its category. A missing file or malformed XML throws out of this method.
		/// </summary>
		void Load() {
			rpcRecords = ReadRpcRecords();

			LogWriter.Info(logger, EmbeddedStrings.GetString(5892));

			using (FileStream texturesFile = new FileStream(string.Format(EmbeddedStrings.GetString(5929), cacheSettings.RootPath), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				List<CategoryMapping> entries = ((CategoryMappingFile)categoryMappingSerializer.Deserialize(texturesFile)).Items;
				
				// ToDictionary throws if two entries share a category name.
				categorySettings = entries.ToDictionary(e => e.Category, e => new PlacementSettings { DisplayText = e.ModelFileName, FitAabb = e.FitAabb, RandomRotation = e.RandomRotation });
			}
			
			using (FileStream materialsFile = new FileStream(string.Format(EmbeddedStrings.GetString(6002), cacheSettings.RootPath), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				List<RpcMapping> entries = ((RpcMappingFile)rpcMappingSerializer.Deserialize(materialsFile)).Items;
				
				rpcSettings = new Dictionary<string, PlacementSettings>(entries.Count);
				foreach (RpcMapping materialEntry in entries) {
					string texturePath = materialEntry.ModelFileName;

					// With no matching category, a mapping gets FitAabb true and RandomRotation
					// false, and keeps its own path even if that path is empty.
					var textureWarp = true;
					var textureInvert = false;
					PlacementSettings textureData;
					if (categorySettings.TryGetValue(materialEntry.Category, out textureData)) {
						if (string.IsNullOrEmpty(texturePath)) {
							texturePath = textureData.DisplayText;
						}

						textureWarp = textureData.FitAabb;
						textureInvert = textureData.RandomRotation;
					}

					string alternativeTexturePath;
					// The locator may replace the path; otherwise the mapped path is kept as it
					// is.
					if (packageLocator.TryResolvePath(texturePath, out alternativeTexturePath)) {
						texturePath = alternativeTexturePath;
					}

					// Add throws on a repeated Guid.
					rpcSettings.Add(materialEntry.Guid,
						new PlacementSettings { DisplayText = texturePath, FitAabb = textureWarp, RandomRotation = textureInvert });
				}
			}

			using (FileStream rpcsFile = new FileStream(string.Format(EmbeddedStrings.GetString(6107), cacheSettings.RootPath), FileMode.Open, FileAccess.Read, FileShare.Read)) {
				Dictionary<string, Tuple<List<string>, List<string>>> incomingData = ((CategoryCatalog)categoryCatalogSerializer.Deserialize(rpcsFile)).EltadorCategories.ToDictionary(e => e.Category, e => new Tuple<List<string>, List<string>>(e.ModelFiles, e.Subcategories));
				var outgoingData = new Dictionary<string, Tuple<List<string>, List<string>>>();
				// Each pass appends the files of the currently listed subcategories and replaces
				// that list with their subcategory lists, so the covered depth roughly doubles per
				// pass. For a chain A→B→C, pass one gives A the files of A and B with C still
				// pending, and pass two adds C's files. Files reached by two paths appear twice,
				// which doubles their weight in PickVariant.
				for (int i = 0; i < 5; i++) {
					foreach (string rpcPath in incomingData.Keys) {
						var data = new Tuple<List<string>, List<string>>(incomingData[rpcPath].Item1.Select(p => p).ToList(), new List<string>());

						// Every listed subcategory must itself be a catalog key, or the indexer
						// throws KeyNotFoundException.
						foreach (string familyId in incomingData[rpcPath].Item2) {
							data.Item1.AddRange(incomingData[familyId].Item1);
							data.Item2.AddRange(incomingData[familyId].Item2);
						}

						outgoingData.Add(rpcPath, data);
					}

					incomingData.Clear();
					foreach (var keyValuePair in outgoingData) {
						incomingData.Add(keyValuePair.Key, keyValuePair.Value);
					}

					outgoingData.Clear();
				}

				foreach (var keyValuePair in incomingData) {
					categoryModelFiles.Add(keyValuePair.Key, keyValuePair.Value.Item1);
				}
			}
		}

		public PlacementSettings ResolveEntry(AppearanceAsset materialDatum) {
			EnsureLoaded();

			// Drops the first four characters of the asset name to get the id, so a shorter name
			// throws.
			var contentId = ((AssetNode)materialDatum).Name.Substring(4);

			PlacementSettings texturePathData;
			// A per-id mapping wins. Otherwise the record's category settings or a keyword
			// fallback are used.
			if (TryGetRpcSettings(contentId, out texturePathData) || TryGetCategorySettings(contentId, out texturePathData)) {
				// The copy keeps the shared dictionary entry from being overwritten by the chosen
				// variant.
				if (texturePathData.DisplayText.StartsWith(categoryPrefix)) {
					texturePathData = new PlacementSettings { DisplayText = texturePathData.DisplayText, FitAabb = texturePathData.FitAabb, RandomRotation = texturePathData.RandomRotation };
					PickVariant(contentId, texturePathData);
				}

				return texturePathData;
			}

			// The shared empty instance is returned when the id has neither a mapping nor a
			// record.
			return emptySettings;
		}

		private bool TryGetRpcSettings(string contentId, out PlacementSettings texturePathData) {
			if (rpcSettings.TryGetValue(contentId, out texturePathData)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Falls back to keyword matching only when a record exists but its category has no entry
		/// in the category settings.
		/// </summary>
		private bool TryGetCategorySettings(string contentId, out PlacementSettings texturePathData) {
			LightFileRecord entry;
			if (rpcRecords.TryGetValue(contentId, out entry)) {
				if (categorySettings.TryGetValue(entry.Category, out texturePathData)) {
					return true;
				}

				if (TryGetFallbackSettings(contentId, out texturePathData)) {
					return true;
				}
			}

			texturePathData = emptySettings;
			return false;
		}

		private bool TryGetFallbackSettings(string contentId, out PlacementSettings texturePathData) {
			LightFileRecord entry;
			if (rpcRecords.TryGetValue(contentId, out entry)) {
				// These substrings are checked before the rotation keywords, so a category
				// matching both gets the fixed preset.
				if (entry.Category.Contains(EmbeddedStrings.GetString(6182)) || entry.Category.Contains(EmbeddedStrings.GetString(6195))) {
					texturePathData = fixedSettings;
					return true;
				}

				if (ContainsRotationKeyword(entry.Category)) {
					texturePathData = rotatedSettings;
					return true;
				}
			}

			texturePathData = emptySettings;
			return false;
		}

		private bool ContainsRotationKeyword(string texturePath) {
			if (texturePath.Contains(EmbeddedStrings.GetString(6210)) || texturePath.Contains(EmbeddedStrings.GetString(6219)) || texturePath.Contains(EmbeddedStrings.GetString(6230)) || texturePath.Contains(EmbeddedStrings.GetString(6241))) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// True only when the id has a record whose category contains a rotation keyword; the XML
		/// mappings play no part.
		/// </summary>
		public bool IsMapped(string contentId) {
			EnsureLoaded();

			LightFileRecord entry;
			return rpcRecords.TryGetValue(contentId, out entry) && ContainsRotationKeyword(entry.Category);
		}

		void PickVariant(string contentId, PlacementSettings texturePathData) {
			// The text after the prefix is the catalog category name. If that category is not in
			// the catalog, the text keeps its prefix.
			string rpcRelativePath = texturePathData.DisplayText.Substring(categoryPrefix.Length);

			List<string> rpcPaths;
			if (categoryModelFiles.TryGetValue(rpcRelativePath, out rpcPaths)) {
				// The same seed gives the same index, so the same id picks the same file within a
				// process. For example, with three files Next(3) yields 0, 1 or 2.
				Random rng = new Random(GetSeed(contentId));
				int pathIndex = rng.Next(rpcPaths.Count);

				string rpcPath = rpcPaths[pathIndex];
				string alternativeRpcPath;
				if (packageLocator.TryResolvePath(rpcPath, out alternativeRpcPath)) {
					rpcPath = alternativeRpcPath;
				}

				// This writes into the per-call copy made by ResolveEntry, so the instances stored
				// in the settings dictionaries keep the category reference for later lookups.
				texturePathData.DisplayText = rpcPath;
			}
		}

		/// <summary>
		/// Prefers the record's Description as the seed source and falls back to the id itself.
		/// </summary>
		private int GetSeed(string contentId) {
			LightFileRecord entry;
			if (rpcRecords.TryGetValue(contentId, out entry)) {
				return entry.Description.GetHashCode();
			}

			return contentId.GetHashCode();
		}

		Dictionary<string, LightFileRecord> ReadRpcRecords() {
			using (ApiAccess access = contentApi.RequestApiAccess()) {
				// With no API access, returns an empty map, so lookups find no records and no
				// error is logged.
				if (access == null) return new Dictionary<string, LightFileRecord>();

				uint count;
				IntPtr ids, names, thumbnails;
				FrameResult call = access.Api.Eltador_GetRpcMappings(access.Instance, out count, out ids, out names, out thumbnails);

				var result = new Dictionary<string, LightFileRecord>((int)count);

				// A call that succeeds with zero entries is logged as an error the same way as a
				// failed call.
				if (count == 0 || call != FrameResult.Success) {
					LogWriter.Error(logger, EmbeddedStrings.GetString(6252) + call.ToString());
					return result;
				} else {
					var idPtrs = new IntPtr[count];
					var namePtrs = new IntPtr[count];
					var thumbnailPtrs = new IntPtr[count];
					
					Marshal.Copy(ids, idPtrs, 0, (int)count);
					Marshal.Copy(names, namePtrs, 0, (int)count);
					Marshal.Copy(thumbnails, thumbnailPtrs, 0, (int)count);
					
					for (int i = 0; i < (int)count; ++i) {
						// Ids are read as ANSI strings; the name and description arrays are read
						// as UTF-16.
						string rpcId = Marshal.PtrToStringAnsi(idPtrs[i]);
						string rpcName = Marshal.PtrToStringUni(namePtrs[i]);
						string rpcThumbnail = Marshal.PtrToStringUni(thumbnailPtrs[i]);
						// The native name is stored as Category; the fallback keyword checks and
						// IsMapped search it.
						result.Add(rpcId, new LightFileRecord { Name = rpcId, Category = rpcName, Description = rpcThumbnail });
						
						// Each string is freed with FreeCoTaskMem once copied into managed memory.
						Marshal.FreeCoTaskMem(idPtrs[i]);
						Marshal.FreeCoTaskMem(namePtrs[i]);
						Marshal.FreeCoTaskMem(thumbnailPtrs[i]);
					}
					
					// The three pointer arrays are freed after all their strings.
					Marshal.FreeCoTaskMem(ids);
					Marshal.FreeCoTaskMem(names);
					Marshal.FreeCoTaskMem(thumbnails);
				}
				
				return result;
			}
		}
	}
}
