/*
 * Builds BIM elements from an exported world tree. It groups the tree's models by host element
 * GUID and queries the host for each element's name and category. Each element's paths are mapped
 * to flat-world instance ids, and elements that cannot be read are dropped. The name buffer's
 * cleanup callback is run once, after all queries have finished.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.DependencyInjection;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.WorldExport;

namespace Eltador.Archicad.Plugin.Bim;

public class BimElementReader : IBimElementReader
{
    /// <summary>
    /// Used when the host gives no category, an empty one, or one equal to UndefinedCategoryName.
    /// </summary>
    internal const string DefaultCategoryName = "General";
    private const string UndefinedCategoryName = "Undefined";
    private const int MaxNameLength = 1024;

    private readonly ArchicadBimElementFactory _bimElementFactory;
    private readonly IHostApi _hostApi;
    private readonly ILogger _logger;

    public BimElementReader(ArchicadBimElementFactory bimElementFactory, IHostApi hostApi, ILogger logger)
    {
        _bimElementFactory = bimElementFactory;
        _hostApi = hostApi;
        _logger = logger;
    }

    public IBimElement[] GetBimElements(
        ExportedModelInstance worldTree,
        ICadDocument document,
        FlatWorldContext worldContext)
    {
        // With null as the earlier tree, AddedModels is used as the set of models to read.
        var treeDifferences = new TreeDifferences(null, worldTree);

        HostApi.CallbackMethod cleanup = null;

        try
        {
            return treeDifferences.AddedModels
                .Where(x => x.Path.InstanceId.Id is Guid)
                .GroupBy(x => (Guid)x.Path.InstanceId.Id, x => x.Path)
                .Select(elementPaths =>
                {
                    var id = elementPaths.Key;

                    // Get name
                    if (_hostApi.ACWAPI_GetElementName(ref id, MaxNameLength, out string name, out var nameCleanup) != HostApiErrCode.NoError ||
                        name.Length == 0)
                    {
                        _logger.LogDebug($"Could not get name of {id}");

                        return null;
                    }

                    // Only the first cleanup callback returned is kept, and it is invoked once in
                    // finally. ToArray runs inside the try block, so every lazy query has finished
                    // before cleanup runs.
                    cleanup ??= nameCleanup;

                    // Get category name
                    if (_hostApi.ACWAPI_GetCategoryName(ref id, out string categoryName) != HostApiErrCode.NoError)
                    {
                        _logger.LogDebug($"Could not get category name of {id}");
                        categoryName = null;
                    }

                    if (string.IsNullOrEmpty(categoryName) || categoryName == UndefinedCategoryName)
                    {
                        categoryName = DefaultCategoryName;
                    }

                    var elementDefinition = new ArchichadBimElementDefinition
                    {
                        Id = id,
                        Name = name,
                        CategoryName = categoryName,
                        AssociatedInstanceIds = elementPaths.Select(worldContext.MapInstanceId).ToArray()
                    };

                    return _bimElementFactory.CreateBimElement(document, elementDefinition);
                })
                .Where(x => x != null)
                .ToArray();
        }
        finally
        {
            cleanup?.Invoke();
        }
    }
}
