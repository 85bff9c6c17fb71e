using System.IO.Compression;
using Eltador.AssetEditing.AssetConversion;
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

public sealed class ContentToolingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ContentToolingTests").FullName;
    private readonly DeletionQueue _deletionQueue = new();
    private readonly NativeFileSystemProvider _fileSystem = new(new EmptyLogger());

    public void Dispose()
    {
        Directory.Delete(_dir, true);
        _deletionQueue.Directories.ForEach(d => Directory.Delete(d, true));
    }

    private sealed class Directories(string converterExe) : IApplicationDirectories
    {
        public string RootPath => "";
        public string PathToRendererBinaries => "";
        public string PathToRendererTextures => "";
        public string LocalizationBaseDir => "";
        public string EltadorStandaloneHostLauncherDir => "";
        public string AssetConverterGltfExe => converterExe;
    }

    private sealed class DeletionQueue : IDeletionQueue
    {
        public List<string> Directories { get; } = [];
        public bool AddFileDeletion(string file) => true;
        public bool AddDirectoryDeletion(string directory) { Directories.Add(directory); return true; }
        public void ExecuteQueuedDeletions() { }
        public void Dispose() { }
    }

    /// <summary>
    /// The converter as a shell script: "encrypt" copies, any model conversion fails without a result (so a glTF
    /// source is used as it is).
    /// </summary>
    private EltadorAssetConverter CreateConverter()
    {
        var script = Path.Combine(_dir, "AssetConverterglTF.exe");
        File.WriteAllText(script, """
            #!/bin/sh
            case "$1" in encrypt) cp "$2" "$3";; *) exit 1;; esac
            """.ReplaceLineEndings("\n"));
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var logger = new EmptyLogger();
        return new EltadorAssetConverter(new Directories(script), new ProcessProvider(), _fileSystem, _deletionQueue,
            new MaterialPacker(_fileSystem, logger), logger);
    }

    private static AssetMaterialPackage CreatePackage(string filename)
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            archive.CreateEntry(filename);
        }

        zip.Position = 0;
        var package = new AssetMaterialPackage(filename);
        package.SetData(zip);
        return package;
    }

    /// <summary>One triangle with the given ENS materials, as the converter writes it.</summary>
    private string WriteGltf(params string[] materialNames)
    {
        var bytes = new[] { 0f, 0, 0, 1, 0, 0, 0, 2, 0 }.SelectMany(BitConverter.GetBytes)
            .Concat(new[] { 0, 1, 2 }.SelectMany(BitConverter.GetBytes)).ToArray();
        File.WriteAllBytes(Path.Combine(_dir, "model.bin"), bytes);
        var gltf = JObject.Parse("""
            {
              "asset": { "version": "2.0" }, "extensionsUsed": [ "ENS_material" ],
              "nodes": [ { "mesh": 0 } ], "meshes": [ { "primitives": [ { "attributes": { "POSITION": 0 }, "indices": 1, "material": 0 } ] } ],
              "accessors": [ { "bufferView": 0, "componentType": 5126, "count": 3, "type": "VEC3", "min": [ 0, 0, 0 ], "max": [ 1, 2, 0 ] },
                             { "bufferView": 1, "componentType": 5125, "count": 3, "type": "SCALAR" } ],
              "bufferViews": [ { "buffer": 0, "byteOffset": 0, "byteLength": 36 }, { "buffer": 0, "byteOffset": 36, "byteLength": 12 } ],
              "buffers": [ { "uri": "model.bin", "byteLength": 48 } ]
            }
            """);
        gltf["materials"] = new JArray(materialNames.Select(n => new JObject
        {
            ["name"] = n, ["extensions"] = new JObject { ["ENS_material"] = new JObject { ["materialType"] = 0 } }
        }));
        var path = Path.Combine(_dir, "model.gltf");
        File.WriteAllText(path, gltf.ToString());
        return path;
    }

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
            var listed = AssetProjectSerializer.DeserializeMetadataOnly(stream);
            Assert.Null(listed.ModelData.SourceGtlf);
            Assert.Empty(listed.ModelData.MaterialPackages);
            Assert.True(listed.Attachments.ContainsKey(AssetMetaInfoProvider.MetaInfoFileName));
        }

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

        importer.ImportSourceModel(project, model, c => { asked = c.DuplicateMaterialNames; return ModelImportConflictResolution.Cancel; });

        Assert.Equal(["Wood"], asked);
        Assert.Null(project.ModelData.SourceGtlf);
        Assert.Same(oldWood, project.ModelData.MaterialPackages.Values.Single());

        importer.ImportSourceModel(project, model, _ => ModelImportConflictResolution.Keep);

        Assert.NotNull(project.ModelData.SourceGtlf);
        Assert.NotNull(project.MetaData.AssetOutline);
        Assert.Same(oldWood, project.ModelData.MaterialPackages["Wood.matpkg"]);
        Assert.True(project.ModelData.MaterialPackages.ContainsKey("Metal.matpkg"));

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
        Assert.Equal([1, 2, 3], data);
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), textureName)));
    }
}
