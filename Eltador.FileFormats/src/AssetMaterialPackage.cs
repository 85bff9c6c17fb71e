/*
 * Represents a material package attachment whose filename must end in .matpkg and whose data must
 * pass the shared compressed-format check.
 */
using System;
using System.IO;

namespace Eltador.FileFormats;

public class AssetMaterialPackage : AssetAttachment
{
    public const string FileExtension = ".matpkg";

    public AssetMaterialPackage(string filename) : base(filename)
    {
        if (!filename.EndsWith(FileExtension))
        {
            throw new ArgumentException($"Filename must match *{FileExtension}");
        }
    }


    /// <summary>
    /// Rejects any data that the verifier does not report as compressed.
    /// </summary>
    protected override void VerifyStream(MemoryStream stream)
    {
        if (!DataFormatVerifier.IsCompressedData(stream))
        {
            throw new ArgumentException("Asset material package data is not in zip format.");
        }
    }
}
