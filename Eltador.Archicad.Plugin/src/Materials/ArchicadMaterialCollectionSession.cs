/*
 * Reads materials from the host API and parses them into Material objects, optionally skipping
 * materials via a predicate on their export id. The collect methods fetch a disposable index array
 * and read each index. They drop entries without a name, parse the rest, and report progress per
 * parsed material. Cancellation is checked before each read and each parse. A cancelled collection
 * returns an empty list instead of any partial results.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public class ArchicadMaterialCollectionSession : IArchicadMaterialCollectionSession
{
    private readonly Predicate<ExportId>? _materialFilter;
    private readonly IHostApi _hostApi;
    private readonly ArchicadTextureParser _textureParser;
    private readonly IProgressReporter _progressReporter;
    private readonly ILogger _logger;

    public ArchicadMaterialCollectionSession(Predicate<ExportId>? materialFilter, IHostApi hostApi, ArchicadTextureParser textureParser,
        IProgressReporter progressReporter, ILogger logger)
    {
        _materialFilter = materialFilter;
        _hostApi = hostApi;
        _textureParser = textureParser;
        // A null reporter is replaced so later progress calls need no null checks.
        _progressReporter = progressReporter ?? new NullProgressReporter();
        _logger = logger;
    }

    public IList<(Material, ViewMaterialIndex)> CollectViewMaterials(CancellationToken cancellationToken)
    {
        using var indices = _hostApi.ACWAPI_GetViewMaterialIndexArray();
        _logger.LogInformation($"Fetching {indices.Count} view materials.");
        return CollectMaterials(indices, cancellationToken);
    }

    public IList<(Material, LibraryMaterialIndex)> CollectLibraryMaterials(CancellationToken cancellationToken)
    {
        using var indices = _hostApi.ACWAPI_GetLibraryMaterialIndexArray();

        _logger.LogInformation($"Fetching {indices.Count} library materials.");
        return CollectMaterials(indices, cancellationToken);
    }

    public ArchicadMaterial ReadMaterial(ArchicadMaterial cadMaterial)
    {
        // The stored index is used only when present and valid; otherwise the host looks the
        // material up by name.
        var archicadIndex = cadMaterial.Id.Index != null && cadMaterial.Id.Index.IsValid()
            ? cadMaterial.Id.Index
            : _hostApi.ACWAPI_FindMaterial(cadMaterial.Name);

        var (nativeMaterial, newIndex) = ReadMaterial(archicadIndex, CancellationToken.None);
        // Data is left untouched when nothing was read, but Id is still updated with the returned
        // index, which is index 0 after a host error.
        if (nativeMaterial != null)
            cadMaterial.Data = ParseMaterial(nativeMaterial, CancellationToken.None);
        cadMaterial.Id = cadMaterial.Id with { Index = newIndex};

        return cadMaterial;
    }

    public int GetDuplicateMaterialCount(string materialName)
    {
        return _hostApi.ACWAPI_GetDuplicateMaterialCount(materialName);
    }

    private IList<(Material material, TIndex index)> CollectMaterials<TIndex>(
        MaterialIndexEnumberable<TIndex> indices, CancellationToken cancellationToken) where TIndex : MaterialIndex, new()
    {
        _progressReporter.TotalNumOfMaterials = indices.Count;

        try
        {
            // The query is lazy until ToList, so cancellation thrown during reading or parsing is
            // raised inside this try.
            return indices
                .Select(index => ReadMaterial(index, cancellationToken))
                .Where(entry => entry.material?.Name != null)
                .Select(entry => (ParseMaterial(entry.material!, cancellationToken), entry.index))
                .ToList();
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Collecting materials was cancelled.");
            return new List<(Material, TIndex)>();
        }
    }

    /// <summary>
    /// The predicate is turned into a native callback: it maps the material name to an ExportId and
    /// marshals the bool result to the host.
    /// </summary>
    private (ArchicadMaterialData? material, T index) ReadMaterial<T>(T index, CancellationToken cancellationToken) where T : MaterialIndex, new()
    {
        HostApi.MaterialFilterMethod? filterMethod = null;
        if (_materialFilter != null)
        {
            Marshaling.Bool ShouldReadMaterial(string name) => (Marshaling.Bool)_materialFilter(ArchicadMaterial.Identifier.CreateExportId(name));
            filterMethod = ShouldReadMaterial;
        }

        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var nativeMaterial = _hostApi.ACWAPI_ReadMaterialData(index, filterMethod);
            return (nativeMaterial, index);
        }
        catch (ArchicadApi.Exceptions.ArchicadInternalException e)
        {
            _logger.LogException(e);
            // A host error is logged and turned into a null material with a fresh index of 0, so
            // one bad material does not stop the collection.
            return (null, new T { Index = 0 });
        }
    }

    private Material ParseMaterial(ArchicadMaterialData nativeMaterial, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var pass = new ArchicadMaterialParsingPass(nativeMaterial, _textureParser, _logger);
        var ecoMaterial = pass.ParseMaterial();

        // Called only after a successful parse, so skipped or unreadable materials do not count
        // towards TotalNumOfMaterials.
        _progressReporter.ReportMaterialFinished();

        return ecoMaterial;
    }
}
