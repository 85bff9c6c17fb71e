/*
 * Runs one material through the pipeline. ParseMaterial first ensures the Archicad material
 * carries Eltador data, then hands it to ArchicadMaterialParser. Missing data is built from the
 * native material and then overridden by name keywords, so keyword presets apply only when the
 * data is created here. Data that is already present is used as it is.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

/// <summary>
/// Builds one renderer material from one Archicad material, creating the Eltador data first when
/// it is absent.
/// </summary>
public class ArchicadMaterialParsingPass
{
    private readonly ArchicadMaterialData _materialData;
    private readonly ArchicadTextureParser _textureParser;
    private readonly ILogger _logger;

    public ArchicadMaterialParsingPass(
        ArchicadMaterialData materialData,
        ArchicadTextureParser textureParser,
        ILogger logger)
    {
        _materialData = materialData;
        _textureParser = textureParser;
        _logger = logger;
    }

    public Material ParseMaterial()
    {
        // Must come before the parser is built, because every build step reads
        // EltadorMaterialData; a null there would end in the fallback material.
        EnsureEltadorMaterialDataInited();
        
        var cadMaterialParser = new ArchicadMaterialParser(_materialData, _textureParser, _logger);
        return cadMaterialParser.CreateCadMaterial();
    }

    private void EnsureEltadorMaterialDataInited()
    {
        if (_materialData.EltadorMaterialData is null)
        {
            _materialData.EltadorMaterialData = EltadorMaterialDataSerializer.CreateFromNativeMaterial(_materialData);
            _materialData.EltadorMaterialData.ApplyKeywordParameters(_materialData);
        }
    }
}
