/*
 * Builds a video texture from a tag in a Revit material's instance comments parameter. The first
 * "[video:...]" tag, matched case-insensitively, is split on "|" into a file path, a width and
 * height in meters, and a rotation in degrees. Only the path is required, and it must exist
 * according to the file system provider. Width and height default to 1 and rotation to 0 when they
 * are missing or unparsable. The same path is used for both the video and thumbnail sources, and
 * the sizes plus the rotation in radians form the texture transformation.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;

using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Materials.Textures;
using Eltador.UnitConversion;

using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Materials.Textures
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
            // The parameter may be absent, which the null-conditional handles. A parameter without
            // a value also leads to false.
            var commentParameter = material.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);

            if (commentParameter?.HasValue == true)
            {
                var comment = commentParameter.AsString();

                if (!string.IsNullOrWhiteSpace(comment) &&
                    TryExtractVideoTextureParams(comment, out var videoTextureParameters))
                {
                    videoTexture = new VideoTexture
                    {
                        VideoSource = new FilepathTextureSource
                        {
                            Filepath = videoTextureParameters.Filepath
                        },
                        ThumbnailSource = new FilepathTextureSource
                        {
                            Filepath = videoTextureParameters.Filepath
                        },
                        Transformation = TextureTransformationHelper.GetTransformationDouble(
                            videoTextureParameters.WidthMeter,
                            videoTextureParameters.HeightMeter,
                            Calculator.DegreeToRadian(videoTextureParameters.RotationDegree))
                    };

                    return true;
                }
            }

            videoTexture = null;
            return false;
        }

        internal bool TryExtractVideoTextureParams(
            string serializedVideoTextureParamsHaystack,
            out (string Filepath, double WidthMeter, double HeightMeter, double RotationDegree)
                videoTextureParameters)
        {
            // Reset first so every false return leaves (null, 0, 0, 0) in the out value.
            videoTextureParameters = (null, 0, 0, 0);

            // Group 1 takes everything up to the first "]", so a path cannot contain "]". For
            // example, "x [video:C:\v.mp4|2|1.5|90]" captures "C:\v.mp4|2|1.5|90".
            Regex serializedVideoTextureParamsFinderRegex = new Regex(@"\[video:([^\]]*)\]",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

            var match = serializedVideoTextureParamsFinderRegex.Match(serializedVideoTextureParamsHaystack);
            if (!match.Success && match.Groups.Count < 2)
            {
                return false;
            }

            // RemoveEmptyEntries shifts the positions of later values. For example, "p||2" gives
            // ["p","2"], so 2 becomes the width, not the height.
            string[] serializedVideoTextureParams =
                match.Groups[1].Value.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);

            if (!serializedVideoTextureParams.Any())
            {
                return false;
            }

            int index = 0;
            // Keys are positions after splitting, and values are trimmed. A whitespace-only
            // segment survives the split and becomes an empty string.
            var dictionary = serializedVideoTextureParams.ToDictionary(_ => index++, v => v.Trim());
            string filepath = dictionary[0];

            // The existence check uses the trimmed path, and that same trimmed path is stored in
            // the result.
            if (!_fileSystemProvider.Exists(filepath))
            {
                return false;
            }

            double width = 1;
            if (dictionary.TryGetValue(1, out string widthString) && TryParseDouble(widthString, out double parsedWidth))
            {
                width = parsedWidth;
            }

            double height = 1;
            if (dictionary.TryGetValue(2, out string heightString) && TryParseDouble(heightString, out double parsedHeight))
            {
                height = parsedHeight;
            }

            // Rotation is parsed as an integer with the default culture, so "90.5" fails and the
            // rotation stays 0. It is widened to double in the tuple.
            int rotation = 0;
            if (dictionary.TryGetValue(3, out string rotationString) && int.TryParse(rotationString, out int parsedRotation))
            {
                rotation = parsedRotation;
            }

            videoTextureParameters = (filepath, width, height, rotation);
            return true;
        }

        /// <summary>
        /// AllowDecimalPoint alone permits no sign, no thousands separator and no surrounding
        /// whitespace, so "-1" fails and the caller keeps its default. Under a culture that uses
        /// "," for decimals, "1.5" fails the current-culture attempt and parses as 1.5 under the
        /// invariant culture.
        /// </summary>
        private static bool TryParseDouble(string s, out double d)
        {
            // Strings containing decimal separators are not parseable without a culture when they contain more
            // than one "." or "," even if they would be parseable when numeric values are converted individually,
            // which is confusing behavior
            // Therefore, first try to parse with current culture, then invariant culture
            if (double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out d) ||
                double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d))
            {
                return true;
            }

            // On failure d is NaN, but callers ignore it and keep their defaults.
            d = double.NaN;
            return false;
        }
    }
}
