/*
 * Builds a video texture from a material whose description holds a tag of the form
 * [video:filepath|hflip|vflip|rotation]. The tag is found by regex, split on '|', and each part
 * trimmed. The first part must name an existing file, and the optional flips and rotation default
 * to 1, 1 and 0. The same file serves as video and thumbnail source, and the flips plus the
 * rotation converted from degrees to radians form the texture transformation.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Eltador.Cad.Materials;
using Eltador.Export.Extensions;
using Eltador.FileSystem;
using Eltador.FileSystem.Protocol;
using Eltador.Materials.Textures;
using GlmSharp;
using Eltador.UnitConversion;
using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Export
{
    public class VideoTextureExtractor
    {
        private readonly IFileSystemProvider _fileSystemProvider;

        public VideoTextureExtractor(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public bool TryExtractVideoTexture(Material material, out VideoTexture videoTexture)
        {
            // Only the material's description parameter is read; no value or blank text yields
            // false.
            Parameter parameter = material.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
            if (parameter.HasValue)
            {
                var value = parameter.AsString();
                if (!string.IsNullOrWhiteSpace(value) && TryExtractVideoTextureParams(value, out var contentUri))
                {
                    var texture = new VideoTexture
                    {
                        // For convenience, the same file will be used for both the video source as well as the thumbnail source.
                        VideoSource = new FilepathTextureSource
                        {
                            Filepath = contentUri.filepath
                        },
                        ThumbnailSource = new FilepathTextureSource
                        {
                            Filepath = contentUri.filepath
                        },
                        Transformation = TextureTransformationHelper.GetTransformationDouble(contentUri.horizontalFlip, contentUri.verticalFlip, Calculator.DegreeToRadian(contentUri.rotation))
                    };
                    videoTexture = texture;
                    return true;
                }
            }

            videoTexture = null;
            return false;
        }

        internal bool TryExtractVideoTextureParams(string serializedVideoTextureParamsHaystack, out (string filepath, double horizontalFlip, double verticalFlip, double rotation) videoTextureParameters)
        {
            videoTextureParameters = (null, default, default, default);

            // Case-insensitive, and Match takes the first tag only; the group ends at the first
            // ']', so a path can't contain ']'.
            Regex videoPattern = new Regex(@"\[video:([^\]]*)\]", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var match = videoPattern.Match(serializedVideoTextureParamsHaystack);
            if (!match.Success && match.Groups.Count < 2)
            {
                return false;
            }

            // RemoveEmptyEntries drops empty slots, so '[video:a.mp4||-1]' gives two parts and -1
            // is read as the horizontal flip.
            string[] sourceParameterList = match.Groups[1].Value.Split(new []{"|"}, StringSplitOptions.RemoveEmptyEntries);
            if (!sourceParameterList.Any())
            {
                return false;
            }

            int index = 0;
            // Keys are positions 0 to n-1 after empties are removed, so each TryGetValue below
            // tests whether that many parts exist.
            var sourceParameters = sourceParameterList.ToDictionary(_ => index++, v => v.Trim());

            // Item1: 'filepath'
            var filepath = sourceParameters[0];
            // The trimmed path must exist according to the file system provider, otherwise no
            // texture is made.
            if(!_fileSystemProvider.Exists(filepath))
            {
                return false;
            }

            // Item2: 'horizontalFlip'
            double horizontalFlip = 1;
            // An unparseable flip keeps the default 1, so 'x' leaves 1 while '-1' is taken as is.
            if (sourceParameters.TryGetValue(1, out var horizontalFlipStr) && TryParseDouble(horizontalFlipStr, out var horizontalFlipTmp))
            {
                horizontalFlip = horizontalFlipTmp;
            }

            // Item3: 'verticalFlip'
            double verticalFlip = 1;
            if (sourceParameters.TryGetValue(2, out var verticalFlipStr) && TryParseDouble(verticalFlipStr, out var verticalFlipTmp))
            {
                verticalFlip = verticalFlipTmp;
            }

            // Item4: 'rotation'
            int rotation = 0;
            // Rotation must be whole degrees: '90' gives 90, while '90.5' fails to parse and
            // leaves 0.
            if (sourceParameters.TryGetValue(3, out var rotationStr) && int.TryParse(rotationStr, out var rotationTmp))
            {
                rotation = rotationTmp;
            }

            videoTextureParameters = (filepath, horizontalFlip, verticalFlip, rotation);

            return true;
        }

        /// <summary>
        /// Tries the user's culture first, then the invariant one, so both "0,5" and "0.5" parse.
        /// A leading sign is allowed, so "-1" parses.
        /// </summary>
        private static bool TryParseDouble(string s, out double d)
        {
            if (double.TryParse(s, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out d) ||
                double.TryParse(s, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out d))
            {
                return true;
            }

            // On failure d is NaN rather than 0; the callers here ignore it whenever false is
            // returned.
            d = double.NaN;
            return false;
        }
    }
}
