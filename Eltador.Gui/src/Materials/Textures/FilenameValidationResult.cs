/*
 * Plain data carrier that the texture slot validator fills and the interaction service reads.
 */
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    public class FilenameValidationResult : IFilenameValidationResult
    {
        public string Filename { get; set; }
        public bool IsValid { get; set; }
        public FileNameErrorStatus FileNameErrorStatus { get; set; }
    }
}
