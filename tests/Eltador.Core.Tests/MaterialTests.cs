using System.ComponentModel;
using Eltador.FileSystem;
using Eltador.Materials.ExchangeableExport;
using Xunit;

namespace Eltador.Core.Tests;

/// <summary>
/// Materials: the exchangeable export stays behind its licence check, which the licensing
/// stand-in refuses.
/// </summary>
public class MaterialTests
{
    [Fact]
    public void ExchangeableExportAndImportAreRefusedWithoutLicence()
    {
        var exporter = new ExchangeableMaterialExporter(new NativeFileSystemProvider(), new EmptyLogger());
        string file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.material");

        Assert.Throws<LicenseException>(() => exporter.ExportMaterial(null, file));
        Assert.Throws<LicenseException>(() => exporter.TryImportMaterial(new MemoryStream(), _ => true, out _));
        Assert.False(File.Exists(file));
    }
}
