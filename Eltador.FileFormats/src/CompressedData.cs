using System;
using System.IO;

namespace Eltador.FileFormats
{
    /// <summary>
    /// Zip archive data, such as the generated output of an asset project.
    /// </summary>
    public class CompressedData : BinaryDataContainer
    {
        protected override void VerifyStream(MemoryStream stream)
        {
            if (!DataFormatVerifier.IsCompressedData(stream))
            {
                throw new ArgumentException("Data is not in zip format.");
            }
        }
    }
}
