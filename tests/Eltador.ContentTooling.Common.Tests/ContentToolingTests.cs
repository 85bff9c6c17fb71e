using System.IO.Compression;
using Eltador.AssetEditing.AssetConversion;
using Eltador.AssetEditing.AssetConversion.Tests;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.FileSystem;
using Eltador.ContentTooling.Common.IO;
using Eltador.ContentTooling.Common.IO.ModelImport;
using Eltador.Execution;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Eltador.ContentTooling.Common.Tests;

/// <summary>
/// The asset project file, source model import and texture encryption, worked in a temporary
/// directory.
/// </summary>
public sealed class ContentToolingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ContentToolingTests").FullName;
    private readonly CollectingDeletionQueue _deletionQueue = new();
    private readonly NativeFileSystemProvider _fileSystem = new(new EmptyLogger());

    public void Dispose()
    {
        Directory.Delete(_dir, true);
        // The converter queues directories for deletion, and the test removes them after removing
        // its own.
        _deletionQueue.Directories.ForEach(d => Directory.Delete(d, true));
    }

    /// <summary>
    /// A converter script that only encrypts.
    /// </summary>
    private EltadorAssetConverter CreateConverter() => ConverterScript.Create(_dir, ConverterScript.EncryptOnly, _fileSystem, _deletionQueue);

    private static AssetMaterialPackage CreatePackage(string filename)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed; disposing it
        // writes the finished zip.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            archive.CreateEntry(filename);
        }

        // Rewound so the package reads its data from the start.
        zip.Position = 0;
        var package = new AssetMaterialPackage(filename);
        package.SetData(zip);
        return package;
    }

    private string WriteGltf(params string[] materialNames) => ConverterScript.WriteTriangleGltf(_dir, "model.gltf", materialNames);

    [Fact]
    public void SaveAssetProject_IsReadBackWholeOrMetadataOnly()
    {
        var project = new AssetProject();
        project.ProjectInfo.Id = Guid.NewGuid();
        project.ProjectInfo.UpAxis = Axis.Z;
        project.ModelData.SourceGtlf = new GltfData("m.gltf", [1, 2, 3], "m.bin", [4, 5]);
        project.ModelData.MaterialPackages.Add("Wood.matpkg", CreatePackage("Wood.matpkg"));
        AssetMetaInfoProvider.SetAssetMetaInfo(project, new AssetMetaInfo { Title = "Chair", Description = "", Category = Guid.NewGuid() });
        var file = Path.Combine(_dir, "chair.assetpkg");

        new AssetUtilities(_fileSystem, new FileRecycler(), null).SaveAssetProject(project, file);

        using (var stream = File.OpenRead(file))
        {
            var loaded = AssetProjectSerializer.Deserialize(stream);
            Assert.Equal((project.ProjectInfo.Id, Axis.Z), (loaded.ProjectInfo.Id, loaded.ProjectInfo.UpAxis));
            Assert.Equal([4, 5], loaded.ModelData.SourceGtlf.BufferData);
            Assert.Equal(["Wood.matpkg"], loaded.ModelData.MaterialPackages.Keys);
            Assert.True(AssetMetaInfoProvider.TryGetAssetMetaInfo(loaded, out var metaInfo) && metaInfo.Title == "Chair");
        }

        using (var stream = File.OpenRead(file))
        {
            // A metadata-only read skips the model and the material packages but keeps the
            // attachments, among them the meta info file.
            var listed = AssetProjectSerializer.DeserializeMetadataOnly(stream);
            Assert.Null(listed.ModelData.SourceGtlf);
            Assert.Empty(listed.ModelData.MaterialPackages);
            Assert.True(listed.Attachments.ContainsKey(AssetMetaInfoProvider.MetaInfoFileName));
        }

        // A file cut off after ten bytes is refused with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => AssetProjectSerializer.Deserialize(new MemoryStream(File.ReadAllBytes(file)[..10])));
    }

    [Fact]
    public void ImportSourceModel_AsksAboutClashingMaterialsAndKeepsOrCancels()
    {
        var importer = new SourceModelImporter(CreateConverter(), _fileSystem, new EmptyLogger());
        var project = new AssetProject();
        var oldWood = CreatePackage("Wood.matpkg");
        project.ModelData.MaterialPackages.Add(oldWood.Filename, oldWood);
        var model = WriteGltf("Wood", "Metal");
        IReadOnlyCollection<string> asked = null;

        // Only the clashing name "Wood" is asked about, and cancelling leaves the project as it
        // was.
        importer.ImportSourceModel(project, model, c => { asked = c.DuplicateMaterialNames; return ModelImportConflictResolution.Cancel; });

        Assert.Equal(["Wood"], asked);
        Assert.Null(project.ModelData.SourceGtlf);
        Assert.Same(oldWood, project.ModelData.MaterialPackages.Values.Single());

        // Keep leaves the existing package instance in place and adds only the new material.
        importer.ImportSourceModel(project, model, _ => ModelImportConflictResolution.Keep);

        Assert.NotNull(project.ModelData.SourceGtlf);
        Assert.NotNull(project.MetaData.AssetOutline);
        Assert.Same(oldWood, project.ModelData.MaterialPackages["Wood.matpkg"]);
        Assert.True(project.ModelData.MaterialPackages.ContainsKey("Metal.matpkg"));

        // Replace swaps in a new package under the same name.
        importer.ImportSourceModel(project, model, _ => ModelImportConflictResolution.Replace);

        Assert.NotSame(oldWood, project.ModelData.MaterialPackages["Wood.matpkg"]);
    }

    [Fact]
    public void EncryptTexture_GoesThroughTheConverterAndRemovesThePlainCopy()
    {
        var encryptor = new AssetMaterialEncryptor(CreateConverter(), _fileSystem);
        var textureName = $"wood-{Guid.NewGuid()}.png";

        var (name, data) = encryptor.EncryptTexture(textureName, [1, 2, 3]);

        Assert.Equal(textureName + ".ee", name);
        // The test converter leaves the bytes unchanged; only the name gains ".ee".
        Assert.Equal([1, 2, 3], data);
        // The plain copy written to the temp directory is removed again; the GUID in its name
        // keeps other runs from being mistaken for it.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), textureName)));
    }
}
