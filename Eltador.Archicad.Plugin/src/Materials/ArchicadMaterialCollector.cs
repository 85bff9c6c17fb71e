/*
 * Works as a thin front for material collection. Every public call builds a texture parser and a
 * collection session from the injected host API, texture loader, alpha mask detector and logger,
 * then forwards to the session method of the same name. Library and view collection accept an
 * optional progress reporter, cancellation token and filter. No call order is needed because only
 * the injected services outlive a call.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials.Textures;
using IAlphaMaskDetector = Eltador.Archicad.Plugin.Materials.Textures.IAlphaMaskDetector;

namespace Eltador.Archicad.Plugin.Materials;

/// <summary>
/// Each call builds a new session, so filters and progress reporters never leak between calls.
/// </summary>
public class ArchicadMaterialCollector : IArchicadMaterialCollector
{
    private readonly IHostApi _hostApi;
    private readonly TextureFileLoader _textureFileLoader;
    private readonly ILogger _logger;
    private readonly IAlphaMaskDetector _alphaMaskDetector;

    public ArchicadMaterialCollector(IHostApi hostApi, TextureFileLoader textureFileLoader, IAlphaMaskDetector alphaMaskDetector, ILogger logger)
    {
        _hostApi = hostApi;
        _textureFileLoader = textureFileLoader;
        _alphaMaskDetector = alphaMaskDetector;
        _logger = logger;
    }

    public IList<(Material, LibraryMaterialIndex)> CollectLibraryMaterials(IProgressReporter? progressReporter = null,
        CancellationToken? cancellationToken = null, Predicate<ExportId>? filter = null)
    {
        // Library collection always parses textures with TextureParsingSettings.Default; only view
        // collection lets callers choose the settings.
        var collectionSession = CreateCollectionSession(TextureParsingSettings.Default, progressReporter, filter);
        // With no token, the collection cannot be cancelled. With a token, cancelling makes the
        // session return an empty list instead of throwing.
        return collectionSession.CollectLibraryMaterials(cancellationToken ?? CancellationToken.None);
    }

    /// <summary>
    /// The null default is handed on unchanged to the texture parser, unlike the other calls, which
    /// use TextureParsingSettings.Default.
    /// </summary>
    public IList<(Material, ViewMaterialIndex)> CollectViewMaterials(TextureParsingSettings parsingSettings = null!,
        IProgressReporter? progressReporter = null, CancellationToken? cancellationToken = null, Predicate<ExportId>? filter = null)
    {
        var collectionSession = CreateCollectionSession(parsingSettings, progressReporter, filter);
        return collectionSession.CollectViewMaterials(cancellationToken ?? CancellationToken.None);
    }

    public ArchicadMaterial ReadMaterial(ArchicadMaterial material)
    {
        // Single reads use default texture settings, no progress reporting and no filter.
        return CreateCollectionSession(TextureParsingSettings.Default, null, null).ReadMaterial(material);
    }

    public int GetDuplicateMaterialCount(string materialName)
    {
        // The session only passes the name to the host's duplicate count, so the settings,
        // reporter and filter play no part here.
        return CreateCollectionSession(TextureParsingSettings.Default, null, null).GetDuplicateMaterialCount(materialName);
    }

    private IArchicadMaterialCollectionSession CreateCollectionSession(TextureParsingSettings parsingSettings,
        IProgressReporter? progressReporter, Predicate<ExportId>? filter)
    {
        // Each session gets its own parser, bound to that pass's settings and sharing the
        // detector, file loader and logger.
        var textureParser = new ArchicadTextureParser(parsingSettings, _alphaMaskDetector, _textureFileLoader, _logger);
        // A null reporter is replaced inside the session. A null filter means no filter callback
        // is passed to the host.
        return new ArchicadMaterialCollectionSession(filter, _hostApi, textureParser, progressReporter, _logger);
    }
}
