using Eltador.IO;
using System.IO;

using Newtonsoft.Json;
using System.Windows.Media.Imaging;

namespace Eltador.Assets.Converter;

/// <summary>
/// Type representing a simple converter that can convert objects
/// between Base64 string and BitmapImage
/// </summary>
internal class Base64ToBitmapImageConverter : JsonConverter
{
    #region Methods

    /// <summary>
    /// Determines whether this converter can convert objects of the given type
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(string);
    }

    /// <summary>
    /// Read-JSON data and return Windows BitmapImage
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        BitmapSource bitmapImage = BitmapTools.Load(Convert.FromBase64String(reader.Value.ToString()));

        // Freezing makes the bitmap read-only, so it can be used from threads other than the one
        // that created it.
        bitmapImage.Freeze();

        return bitmapImage;
    }

    /// <summary>
    /// Transforms BitmapImage to Base64 string
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // JPEG is lossy and has no alpha channel, so writing and reading back does not reproduce
        // the original pixels or transparency.
        string base64String = Convert.ToBase64String(StoreInByteArray((BitmapImage)value));
        writer.WriteValue(base64String);
    }

    #endregion Methods

    #region Helpers

    /// <summary>
    /// Transforms BitmapImage to JPEG byte array
    /// </summary>
    private static byte[] StoreInByteArray(BitmapSource image)
    {
        JpegBitmapEncoder encoder = new JpegBitmapEncoder();

        // The metadata is created for the jpg format so it matches the JPEG encoder.
        encoder.Frames.Add(BitmapFrame.Create(image, null, new BitmapMetadata("jpg"), null));

        using (MemoryStream ms = new MemoryStream())
        {
            encoder.Save(ms);

            return ms.ToArray();
        }
    }

    #endregion Helpers
}
