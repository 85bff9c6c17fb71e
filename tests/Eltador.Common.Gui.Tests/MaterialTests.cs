using System.IO;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.MaterialLibrary;
using Eltador.Gui.Materials.Textures;
using Eltador.IO;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Textures;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// Texture files are checked before a slot takes them (unsupported files are refused with a notice), and the
/// material library imports only under an active licence and only when the user lets its textures overwrite
/// existing files.
/// </summary>
public class MaterialTests
{
    [Fact]
    public void UnsupportedTextureFilesAreRefusedWithANotice()
    {
        // The video handler refuses every file, so clip.mp4 is refused even though it is no image.
        var videos = Fake.Of<IVideoTextureHandler>((m, a) => m.Name == nameof(IVideoTextureHandler.ValidateVideoTexture) ? false : null);
        var validator = new TextureSlotFileValidator(videos);
        var notices = new List<string>();
        // Collects the text of each acknowledgment, one for each refused file that goes through
        // confirmation.
        var interaction = Fake.Of<IInteractionProvider>((m, a) =>
        {
            if (m.Name == nameof(IInteractionProvider.RequestAcknowledgment))
            {
                notices.Add((string)a[0]);
            }

            return null;
        });
        var confirmation = new FilenameValidationInteractionService(interaction);

        // The extension check ignores case, and an accepted file raises no notice.
        Assert.True(confirmation.ConfirmValidationResult(validator.Validate("wood.PNG")));
        var text = validator.Validate("notes.txt");
        Assert.Equal(FileNameErrorStatus.UnsupportedFormat, text.FileNameErrorStatus);
        Assert.False(confirmation.ConfirmValidationResult(text));
        // This result is only validated and never confirmed, so it adds no notice and just one is
        // expected.
        Assert.False(validator.Validate("clip.mp4").IsValid);
        Assert.Single(notices);
    }

    [Fact]
    public async Task TheLibraryImportsNothingWithoutAnActiveLicence()
    {
        var downloads = 0;
        var library = CreateLibrary(LicenseError.Expired, () => downloads++, out _);

        // The licence is checked before the package is downloaded, so the download count stays at
        // zero.
        await Assert.ThrowsAsync<InactiveLicenseException>(() => library.TryImportMaterialAsync(Guid.NewGuid(), "Oak", _ => true, default));
        Assert.Equal(0, downloads);
    }

    [Fact]
    public async Task DecliningToOverwriteTexturesImportsNothing()
    {
        var library = CreateLibrary(LicenseError.NoError, () => { }, out var imports);
        var asked = new List<string>();

        var result = await library.TryImportMaterialAsync(Guid.NewGuid(), "Oak", file =>
        {
            asked.Add(file);
            return false;
        }, default);

        Assert.False(result.Succeeded);
        // The caller is asked exactly once, for the one texture the fake exporter offers.
        Assert.Equal(new[] { "oak.png" }, asked);
        Assert.Empty(imports);
    }

    private static Library CreateLibrary(LicenseError error, Action download, out List<string> imports)
    {
        var info = new LicenseInfo
        {
            LicenseData = new LicenseData { Type = LicenseType.Trial, ExpirationDateUtc = DateTime.UtcNow.AddDays(10) },
            LicenseStatus = new LicenseStatus { Error = error, FeatureSet = LicenseFeatureSet.Trial }
        };
        // Only the selected licence is answered; everything else the library asks returns null.
        var license = Fake.Of<IEltadorLicense>((m, a) => m.Name == "get_SelectedLicense" ? info : null);
        var client = Fake.Of<IMaterialDeploymentClient>((m, a) =>
        {
            // Matching on a Guid argument picks the package download by material id.
            if (m.Name == nameof(IMaterialDeploymentClient.GetMaterialPackageAsync) && a[0] is Guid)
            {
                download();
                return Task.FromResult<Stream>(new MemoryStream());
            }

            return null;
        });
        // Unpacking the package asks before each texture that would overwrite a file; declining one fails the import.
        var exporter = Fake.Of<IExchangeableMaterialExporter>((m, a) =>
        {
            if (m.Name == nameof(IExchangeableMaterialExporter.TryImportMaterial) && a[0] is Stream)
            {
                // Whatever the caller answers becomes the result of unpacking, so false fails the
                // import.
                return ((Func<string, bool>)a[1])("oak.png");
            }

            return null;
        });
        var imported = new List<string>();
        var importer = Fake.Of<IMaterialImporter>((m, a) =>
        {
            if (m.Name == nameof(IMaterialImporter.ImportMaterialAsync))
            {
                // Records each material handed to the importer; the list stays empty when the
                // import is abandoned.
                imported.Add((string)a[0]);
            }

            return null;
        });
        imports = imported;
        return new Library(client, exporter, importer, license);
    }

    private sealed class Library(IMaterialDeploymentClient client, IExchangeableMaterialExporter exporter, IMaterialImporter importer, IEltadorLicense license)
        : MaterialLibraryViewModel(client, null, null, exporter, importer, null, null, null, license, null, null, null)
    {
        /// <summary>
        /// Both overrides keep the library from handing the material on to Eltador.
        /// </summary>
        protected override Task SendToEltadorAsync(ExchangeableMaterialPackage material) => Task.CompletedTask;

        protected override Task RevertInEltadorAsync() => Task.CompletedTask;
    }
}
