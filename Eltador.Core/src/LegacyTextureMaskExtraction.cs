/*
 * Gives an exported material its own mask texture file when its mask slot points at the same file
 * as its diffuse slot. It reads the diffuse image through the file-system provider and takes its
 * alpha channel, or a grayscale version when there is no alpha. It saves the result as a PNG under
 * a random name in the temp folder and points the mask slot at that file, keeping the diffuse
 * slot's transformation.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.RendererApi;

namespace Eltador;

public class LegacyTextureMaskExtraction
{
    private readonly IAlphaMaskExtractor _alphaMaskExtractor;
    private readonly IFileSystemProvider _fileSystemProvider;

    public LegacyTextureMaskExtraction(IAlphaMaskExtractor alphaMaskExtractor, IFileSystemProvider fileSystemProvider)
    {
        _alphaMaskExtractor = alphaMaskExtractor;
        _fileSystemProvider = fileSystemProvider;
    }

    public void ExtractMask(ExportedMaterial exportedMaterial)
    {
        // Materials with no diffuse file, or with a mask that is already a separate file, are left
        // untouched.
        if (!RequiresMaskExtraction(exportedMaterial))
        {
            return;
        }

        TextureSlotParams textureSlot = exportedMaterial.Texture.DiffuseTexture;
        BitmapSource bitmapSource;
        using (Stream stream = _fileSystemProvider.OpenRead(textureSlot.File))
        {
            bitmapSource = IO.BitmapTools.Load(stream);
        }

        // As in the mask slot, a texture without alpha falls back to its grayscale conversion.
        BitmapSource mask = _alphaMaskExtractor.ExtractAlphaChannelImage(bitmapSource)
            ?? IO.BitmapTools.ConvertToGrayScale(bitmapSource);

        // A random file name gets a .png extension, so each extraction writes a new file instead
        // of overwriting an earlier mask.
        string maskFile = Path.ChangeExtension(Path.Combine(TempPath.GetTempPath(), Path.GetRandomFileName()), ".png");
        using (Stream maskFileStream = _fileSystemProvider.OpenWrite(maskFile))
        {
            IO.BitmapTools.SaveAccordingToExtension(mask, "png", ImageMetadataRequirement.None, maskFileStream);
        }

        var newMaskTextureParams = TextureSlotParams.Default;
        newMaskTextureParams.File = maskFile;
        // The mask keeps the diffuse texture's transformation, so both sample the same image
        // region.
        newMaskTextureParams.Transformation = textureSlot.Transformation;
        // The slots are read out, changed and assigned back through the Texture setter, so the new
        // mask also sticks if Texture returns a copy.
        var materialTextureSlots = exportedMaterial.Texture;
        materialTextureSlots.MaskTexture = newMaskTextureParams;
        exportedMaterial.Texture = materialTextureSlots;
    }

    private static bool RequiresMaskExtraction(ExportedMaterial exportedMaterial)
    {
        return !string.IsNullOrEmpty(exportedMaterial.Texture.DiffuseTexture.File) && exportedMaterial.Texture.DiffuseTexture.File == exportedMaterial.Texture.MaskTexture.File;
    }
}
