using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Collections.Generic;
using System.Threading;


namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Extract all materials and textures.
/// </summary>
public interface ISketchupMaterialParser
{
    /// <summary>
    /// Interface.ParseAllMaterialsAndTextures
    /// </summary>
    /// <returns>Returns all Materials and Textures as a Dictionary of <see cref="ExportId"/> and <see cref="WorldGraphMaterial"/></returns>
    Dictionary<ExportId, WorldGraphMaterial> ParseAllMaterialsAndTextures(
        IModel model,
        Action<Tuple<int, int>> progress,
        CancellationToken cancellationToken);

    /// <summary>
    /// Interface.ParseAllMaterialsFromExternalDocument
    /// </summary>
    /// <param name="materials">materials</param>
    /// <param name="idGenerator">id generation strategy</param>
    /// <returns>Returns all Materials as a Dictionary of <see cref="ExportId"/> and <see cref="WorldGraphMaterial"/> from another document</returns>
    Dictionary<ExportId, WorldGraphMaterial> ParseAllMaterialsFromExternalDocument(
        IReadOnlyDictionary<ExportId, IMaterial> materials,
        ISketchupExportIdGenerator idGenerator,
        CancellationToken cancellationToken);

    /// <summary>
    /// Interface.ParseMaterial
    /// </summary>
    Material ParseMaterial(IMaterial material, bool shouldExtractTexture);
}
