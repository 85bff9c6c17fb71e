/*
 * Turns a Revit material's texture asset name into a video texture when that text holds a
 * bracketed video entry pointing to an existing file. TryExtractVideoTextureParams parses the file
 * path and the optional X, Y and rotation values. TryExtractVideoTexture then uses the path for
 * both the video and thumbnail sources, and converts X and Y from feet to meters and rotation from
 * degrees to radians.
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
using Calculator = GlmSharp.Calculator;

namespace Eltador.Revit.Plugin.Materials.Textures;

public class VideoTextureExtractor
{
    private readonly IFileSystemProvider _fileSystemProvider;

    public VideoTextureExtractor(IFileSystemProvider fileSystemProvider)
    {
        _fileSystemProvider = fileSystemProvider;
    }


    public bool TryExtractVideoTexture(Autodesk.Revit.DB.Material material, out VideoTexture videoTexture)
    {
        var keyParam = material.get_Parameter(BuiltInParameter.ELEM_ASSET_NAME_TEXTURE_MATSTD);
        // get_Parameter can return null; comparing with true treats a missing parameter the same
        // as one without a value.
        if (keyParam?.HasValue == true)
        {
            string str = keyParam.AsString();
            if (!string.IsNullOrWhiteSpace(str) && TryExtractVideoTextureParams(str, out var t))
            {
                videoTexture = new VideoTexture
                {
                    VideoSource = new FilepathTextureSource{Filepath = t.Filepath},
                    ThumbnailSource = new FilepathTextureSource { Filepath = t.Filepath }
                };
                // For "[video:clip.mp4|2|3|45]" this passes 0.6096 m, 0.9144 m and about 0.785
                // rad.
                videoTexture.Transformation = TextureTransformationHelper.GetTransformationDouble(
                    LengthUnitConverter.FootToMeter(t.X),
                    LengthUnitConverter.FootToMeter(t.Y),
                    Calculator.DegreeToRadian(t.R));

                return true;
            }
        }

        videoTexture = null;
        return false;
    }


    internal bool TryExtractVideoTextureParams(
        string serializedVideoTextureParamsHaystack,
        out (string Filepath, double X, double Y, double R) videoTextureParameters)
    {
        videoTextureParameters = (null, 0d, 0d, 0d);

        var regexFilename = new Regex(@"\[video:([^\]]*)\]", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        var mFilename = regexFilename.Match(serializedVideoTextureParamsHaystack);
        if (!mFilename.Success && mFilename.Groups.Count < 2)
        {
            return false;
        }

        var serializedVideoTextureParams = mFilename.Groups[1].Value;
        // Empty parts are dropped, so in "a.mp4||3" the 3 lands at position 1 and is read as X,
        // not Y.
        var videoTextureParts = serializedVideoTextureParams.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        if (!videoTextureParts.Any())
        {
            return false;
        }

        int i = 0;
        // Keys are zero-based positions; position 0 is always the trimmed file path.
        var videoAssetProperties = videoTextureParts.ToDictionary(_ => i++, v => v.Trim());
        var filepath = videoAssetProperties[0];
        if (!_fileSystemProvider.Exists(filepath))
        {
            return false;
        }

        // X and Y default to 1, and rotation to 0, when a part is missing or fails to parse.
        double x = 1d;
        if (videoAssetProperties.TryGetValue(1, out var xStr) && TryParseDouble(xStr, out var x1))
        {
            x = x1;
        }

        double y = 1d;
        if (videoAssetProperties.TryGetValue(2, out var yStr) && TryParseDouble(yStr, out var y1))
        {
            y = y1;
        }

        var r = 0;
        // Rotation is parsed as an integer, so "45.5" falls back to 0.
        if (videoAssetProperties.TryGetValue(3, out var rStr) && int.TryParse(rStr, out var r1))
        {
            r = r1;
        }

        videoTextureParameters = (filepath, x, y, r);
        return true;
    }

    private static bool TryParseDouble(string s, out double d)
    {
        // Only digits and a decimal point are accepted, so "-2" fails. The current culture is
        // tried first and the invariant culture second, so under a comma-decimal culture both
        // "1,5" and "1.5" give 1.5.
        if (double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out d) ||
            double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d))
        {
            return true;
        }

        d = double.NaN;
        return false;
    }
}
