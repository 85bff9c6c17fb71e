/*
 * Resolves an RPC guid to a replacement model description. Three XML asset files and the
 * renderer's RPC mappings are loaded lazily on the first Get or IsFoliage call. Get tries, in
 * order, an exact guid match from the sample-content file, then the RPC's renderer category looked
 * up in the category file, then a coarse match on words in that category that yields a random
 * person or tree; if all of these fail it returns the empty replacement. Names carrying the
 * Random__ prefix are then resolved to a concrete model from the expanded Eltador category lists,
 * and the final name is matched to an asset id.
 */
using Eltador.Assets;
using Eltador.IO;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Eltador.WorldTransfer
{
    public class RpcParser
    {
        private readonly IEltadorInstance _instance;
        private readonly IApplicationDirectories _applicationDirectories;
        private readonly ILogger _logger;

        /// <summary>
        /// These three fields stay null until LoadMappingDictionary runs, and Initialize uses
        /// _rpcApiMappings as the loaded flag.
        /// </summary>
        private Dictionary<string, RpcReplacement> _sampleContentMappings;
        private Dictionary<string, RpcReplacement> _categoryMappings;
        private Dictionary<string, RpcApiMapping> _rpcApiMappings;
        /// <summary>
        /// Maps each Eltador category name to every model file it owns, including the files
        /// gathered from its subcategories.
        /// </summary>
        private readonly Dictionary<string, List<string>> _eltadorModelsPerCategory = new();

        private static readonly XmlSerializer RpcMappingsSerializer = new(typeof(RpcMappingsList));
        private static readonly XmlSerializer CategoryMappingsSerializer = new(typeof(CategoryMappingsList));
        private static readonly XmlSerializer EltadorCategoriesSerializer = new(typeof(EltadorCategories));

        /// <summary>
        /// Returned when nothing matches; its Name is empty and its Identifier is Guid.Empty.
        /// </summary>
        private static readonly RpcReplacement EmptyReplacement = new();
        /// <summary>
        /// Shared static instances whose names, with the prefix stripped, select the Eltador
        /// categories People and Tree. Get copies them before it replaces the name.
        /// </summary>
        private static readonly RpcReplacement RandomPeople = new() { Name = RandomPrefix + "People", FitAabb = false, RandomRotation = false };
        private static readonly RpcReplacement RandomTree = new() { Name = RandomPrefix + "Tree", FitAabb = true, RandomRotation = true };

        /// <summary>
        /// RandomPrefix is a const, so the static initializers above can use it even though it is
        /// declared after them.
        /// </summary>
        private const string RandomPrefix = "Random__";

        public RpcParser(IEltadorInstance instance, IApplicationDirectories applicationDirectories, ILogger logger)
        {
            _instance = instance;
            _applicationDirectories = applicationDirectories;
            _logger = logger;
        }

        private void Initialize()
        {
            // Loads only once. An empty renderer mapping still counts as loaded, so an unavailable
            // RPC API is not asked again later.
            if (_rpcApiMappings is null)
            {
                using (_logger.BeginScope("Start LoadMappingDictionary", "End LoadMappingDictionary"))
                {
                    LoadMappingDictionary();
                }
            }
        }

        private void LoadMappingDictionary()
        {
            _rpcApiMappings = GetRpcMappings();
            _logger.LogInformation("End GetRpcMappings");

            using (Stream categoryStream = new FileStream(_applicationDirectories.RootPath + @"\Data\Assets\category_mappings.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
            {

                var categoryDict = ((CategoryMappingsList)CategoryMappingsSerializer.Deserialize(categoryStream)).Mappings;
                // ToDictionary throws on a repeated Category value, so each category may appear
                // only once in the file.
                _categoryMappings = categoryDict.ToDictionary(x => x.Category, x => new RpcReplacement { Name = x.Modelfilename, FitAabb = x.FitAabb, RandomRotation = x.RandomRotation });
            }

            using (Stream sampleContentStream = new FileStream(_applicationDirectories.RootPath + @"\Data\Assets\rpc_mappings_revit_sample_content.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var sampleContentDict = ((RpcMappingsList)RpcMappingsSerializer.Deserialize(sampleContentStream)).Mappings;
                _sampleContentMappings = new Dictionary<string, RpcReplacement>(sampleContentDict.Count);
                foreach (var sampleContentEntry in sampleContentDict)
                {
                    string modelFilename = sampleContentEntry.Modelfilename;
                    // These defaults apply when the entry's category has no mapping: keep the
                    // listed file, fit to the bounding box and use no random rotation.
                    bool fitAabb = true;
                    bool randomRotation = false;
                    if (_categoryMappings.TryGetValue(sampleContentEntry.Category, out RpcReplacement catMapping))
                    {
                        // An entry without its own file takes the category's file, which may
                        // itself be a Random__ name. The category's flags always override the
                        // defaults.
                        if (string.IsNullOrEmpty(modelFilename))
                        {
                            modelFilename = catMapping.Name;
                        }
                        fitAabb = catMapping.FitAabb;
                        randomRotation = catMapping.RandomRotation;
                    }
                    // Add throws on a repeated Guid.
                    _sampleContentMappings.Add(sampleContentEntry.Guid, new RpcReplacement { Name = modelFilename, FitAabb = fitAabb, RandomRotation = randomRotation });
                }
            }

            using (Stream eltadorCategoriesStream = new FileStream(_applicationDirectories.RootPath + @"\Data\Assets\eltador_categories.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var eltadorCategoriesDict = ((EltadorCategories)EltadorCategoriesSerializer.Deserialize(eltadorCategoriesStream)).EltadorModels;
                // Item1 holds the model files and Item2 the subcategory names still to expand.
                // Every subcategory must itself be a key here, or the lookup below throws.
                var categoryWithSubcategories = eltadorCategoriesDict.ToDictionary(x => x.Category, x => new Tuple<List<string>, List<string>>(x.ModelFiles, x.Subcategories));

                // recursive search of subcategories - go 5 "levels deep" if Subcategories exist
                var revisedDict = new Dictionary<string, Tuple<List<string>, List<string>>>();
                for (int i = 0; i < 5; i++)
                {
                    foreach (var category in categoryWithSubcategories.Keys)
                    {
                        // Copies the model list so that appending subcategory files never alters
                        // the previous pass's lists.
                        var modelsPerCategory = new Tuple<List<string>, List<string>>(categoryWithSubcategories[category].Item1.Select(x => x).ToList(), new List<string>());
                        foreach (var subcat in categoryWithSubcategories[category].Item2) // loop through any subcategories to find more ModelFiles
                        {
                            modelsPerCategory.Item1.AddRange(categoryWithSubcategories[subcat].Item1);
                            // The parent inherits the subcategory's own subcategories, so the next
                            // pass reaches further down. Example: if A lists B and B lists C, pass
                            // one gives A the files of A and B and leaves C pending; pass two adds
                            // C's files, which by then already include the files of C's own
                            // subcategories.
                            modelsPerCategory.Item2.AddRange(categoryWithSubcategories[subcat].Item2);
                        }
                        revisedDict.Add(category, modelsPerCategory);
                    }

                    // Replaces the source with this pass's result, so the next pass expands the
                    // updated lists.
                    categoryWithSubcategories.Clear();
                    foreach (var category in revisedDict)
                    {
                        categoryWithSubcategories.Add(category.Key, category.Value);
                    }

                    revisedDict.Clear();
                }

                foreach (var category in categoryWithSubcategories)
                {
                    // only take the list of modelFiles, ignore Subcategories at this point
                    _eltadorModelsPerCategory.Add(category.Key, category.Value.Item1);
                }
            }
        }

        public RpcReplacement Get(string guid)
        {
            Initialize();
            if (TryExactMatch(guid, out RpcReplacement replacement))
            {
                // exact sample content match found
            }
            else if (!TryCategoryMatch(guid, out replacement))
            {
                // no category match found for the sample content, so return the empty replacement
                return EmptyReplacement;
            }

            // Entries taken from _sampleContentMappings are shared instances, so the random pick
            // below works on a copy and leaves the prefix in place for later calls.
            if (replacement.Name.StartsWith(RandomPrefix))
            {
                replacement = new RpcReplacement { Name = replacement.Name, FitAabb = replacement.FitAabb, RandomRotation = replacement.RandomRotation, Identifier = replacement.Identifier };
                // If the stripped name is not an Eltador category, the copy keeps its Random__
                // name.
                GetRandomModel(guid, replacement);
            }

            // The asset id is looked up by the final model name. Without a hit, Identifier keeps
            // the value it already had.
            if (RpcAssetReplacementMap.AssetReplacementIdByRpcName.TryGetValue(replacement.Name,
                    out var assetId))
            {
                replacement.Identifier = assetId;
            }

            return replacement;
        }

        private bool TryExactMatch(string guid, out RpcReplacement replacement)
        {
            if (_sampleContentMappings.TryGetValue(guid, out replacement))
            {
                return true;
            }

            return false;
        }

        private bool TryCategoryMatch(string guid, out RpcReplacement replacement)
        {
            // The renderer's category for this guid is first looked up whole in the category
            // mappings; only if that fails are words inside the category name tried.
            if (_rpcApiMappings.TryGetValue(guid, out var rpcMapping))
            {
                if (_categoryMappings.TryGetValue(rpcMapping.Category, out replacement))
                {
                    return true;
                }

                if (TryCoarseCategoryMatch(guid, out replacement))
                {
                    return true;
                }
            }

            replacement = EmptyReplacement;
            return false;
        }

        private bool TryCoarseCategoryMatch(string guid, out RpcReplacement replacement)
        {
            if (_rpcApiMappings.TryGetValue(guid, out var rpcMapping))
            {
                // These are case-sensitive substring tests, and people are checked before foliage.
                // Example: a category containing Walking gets RandomPeople, whose name
                // Random__People later selects a model from the Eltador category People.
                if (rpcMapping.Category.Contains("People") || rpcMapping.Category.Contains("Walking"))
                {
                    replacement = RandomPeople;
                    return true;
                }

                if (IsFoliageCategory(rpcMapping.Category))
                {
                    replacement = RandomTree;
                    return true;
                }
            }

            replacement = EmptyReplacement;
            return false;
        }

        private bool IsFoliageCategory(string category)
        {
            // IsFoliage uses this same test, so the coarse tree fallback and foliage detection
            // agree on the same four words.
            return category.Contains("Tree") || category.Contains("Plant") || category.Contains("Shrub") || category.Contains("Grass");
        }

        public bool IsFoliage(string guid)
        {
            Initialize();
            // Guids missing from the renderer mapping count as non-foliage, even when a
            // sample-content entry exists for them.
            if (_rpcApiMappings.TryGetValue(guid, out var rpcMapping))
            {
                return IsFoliageCategory(rpcMapping.Category);
            }

            return false;
        }

        private void GetRandomModel(string guid, RpcReplacement replacement)
        {
            // Example: Random__Tree yields the Eltador category Tree.
            var category = replacement.Name.Substring(RandomPrefix.Length);
            if (_eltadorModelsPerCategory.TryGetValue(category, out var models))
            {
                // A fresh generator with a fixed seed makes the pick depend only on the seed and
                // the list, not on the order of calls.
                var random = new Random(GetRandomSeed(guid));
                replacement.Name = models[random.Next(models.Count)];
            }
        }

        private int GetRandomSeed(string rpcGuid)
        {
            // use the RPC name (the custom family name) to generate the seed;
            // RPCs sharing the same name therefore get the same model
            if (_rpcApiMappings.TryGetValue(rpcGuid, out var rpcMapping))
            {
                return rpcMapping.Name.GetHashCode();
            }

            // if the custom family name could not be found, use the guid of the RPC
            // (which is unique per RPC) to generate a hash code for the random reference
            return rpcGuid.GetHashCode();
        }

        private Dictionary<string, RpcApiMapping> GetRpcMappings()
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (!scope.TryGetRpcApi(out var api))
                {
                    // Both failure paths return an empty map, so later category lookups simply
                    // miss instead of failing.
                    return new Dictionary<string, RpcApiMapping>();
                }

                if (api.GetRpcMappings(out var mappings) != EltadorResult.SUCCESS)
                {
                    return new Dictionary<string, RpcApiMapping>();
                }

                return mappings;
            }
        }
    }
}
