/*
 * Represents one material for the CAD document layer. It holds an Identifier, optional parsed
 * Material data, and the ArchicadMaterials service. Reads and writes are forwarded to that
 * service, and a preview is derived from the data.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public class ArchicadMaterial : ICadMaterial
{
    private readonly ArchicadMaterials _materials;

    public ICadDocument Document { get; }

    public string Name => Id.Name;

    public Identifier Id { get; set; }

    public Material? Data { get; set; }

    /// <summary>
    /// Built on each access from Data. If the image fade is one, the colour is replaced with the
    /// fallback albedo colour while the preview's material type is kept.
    /// </summary>
    public MaterialPreview? Preview
    {
        get
        {
            var preview = Data.CreatePreview();
            if (Data!.HasImageFadeOfOne())
            {
                preview = new MaterialPreview
                {
                    Color = MaterialConstants.AlbedoColorFallback,
                    MaterialType = preview.MaterialType,
                };
            }

            return preview;
        }
    }

    /// <summary>
    /// Every constructor chains to the identifier constructor, so Document and the materials
    /// service are always set. Data stays null unless a Material is passed.
    /// </summary>
    public ArchicadMaterial(string name, ICadDocument document, ArchicadMaterials materials) : this(new Identifier { Name = name },
        document, materials)
    {
    }

    public ArchicadMaterial(Material data, ICadDocument document, ArchicadMaterials materials) : this(new Identifier { Name = data.Name },
        document, materials)
    {
        Data = data;
    }

    public ArchicadMaterial(Material data, Identifier identifier, ICadDocument document, ArchicadMaterials materials) : this(identifier,
        document, materials)
    {
        Data = data;
    }

    public ArchicadMaterial(Identifier identifier, ICadDocument document, ArchicadMaterials materials)
    {
        Id = identifier;
        Document = document;
        _materials = materials;
    }

    /// <summary>
    /// The texture source option is accepted but not passed on.
    /// </summary>
    public async Task<Material?> ReadAsync(TextureSourceOption _ = TextureSourceOption.Default)
    {
        return await _materials.LoadMaterialDataAsync(this);
    }

    public async Task WriteAsync(Material data)
    {
        await _materials.UpdateMaterialAsync(this, data);
    }

    /// <summary>
    /// A record, so callers update it with with-expressions, as the collection session does with
    /// Index.
    /// </summary>
    public record Identifier
    {
        public string? Name { get; init; }

        public LibraryMaterialIndex? Index { get; init; }

        public Guid Guid { get; init; }

        /// <summary>
        /// All overloads reduce to the material name, so materials with the same name share one
        /// ExportId.
        /// </summary>
        public static ExportId CreateExportId(ICadMaterial material) => CreateExportId(material.Name);

        public static ExportId CreateExportId(Material material) => CreateExportId(material.Name);

        public static ExportId CreateExportId(ArchicadMaterialData data) => CreateExportId(data.Name);

        public static ExportId CreateExportId(string name)
        {
            return new ExportId(name);
        }
    }
}
