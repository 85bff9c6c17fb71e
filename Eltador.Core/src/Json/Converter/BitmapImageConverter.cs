using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;


namespace Eltador.Json.Converter
{
	/// <summary>
	/// Json-Converter to serliaze BitmapImage objects without using BinaryFormatter
	/// </summary>
	public class BitmapImageConverter : JsonConverter
	{
		/// <summary>
		/// Can this object be converted to json?
		/// </summary>
		/// <param name="objectType">The type candidate</param>
		public override bool CanConvert(System.Type objectType)
		{
			return typeof (BitmapImage) == objectType;
		}

		/// <summary>
		/// Reads a BitmapImage
		/// </summary>
		/// <param name="reader">The Json-Reader</param>
		/// <param name="objectType">The type to read</param>
		/// <param name="existingValue">A possibly existing value</param>
		/// <param name="serializer">The Json-Serializer</param>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			var bytes = serializer.Deserialize<byte[]>(reader);
			// A null token or an empty byte array both yield a null image instead of a decode
			// failure.
			if (bytes == null || (bytes.Length == 0)) return null;
			using (var stream = new MemoryStream(bytes))
			{
				var image = new BitmapImage();
				image.BeginInit();
				image.StreamSource = stream;
				// OnLoad decodes the whole image during EndInit, so the stream may be disposed
				// when the using block ends right after the return.
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.EndInit();
				return image;
			}
		}

		/// <summary>
		/// WRites a BitmapImage
		/// </summary>
		/// <param name="writer">The Json-Writer</param>
		/// <param name="value">The object to convert to Json</param>
		/// <param name="serializer">The Json-Serializer</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			using (var stream = new MemoryStream())
			{
				// Images are always written as PNG bytes, which the serializer emits as a base64
				// string and ReadJson reads back as a byte array.
				BitmapEncoder encoder = new PngBitmapEncoder();
				// A value that is not a BitmapSource reaches BitmapFrame.Create as null.
				encoder.Frames.Add(BitmapFrame.Create(value as BitmapSource));
				encoder.Save(stream);
				serializer.Serialize(writer, stream.ToArray());
			}
		}
	}
}
