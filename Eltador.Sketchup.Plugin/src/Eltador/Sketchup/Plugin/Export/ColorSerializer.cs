/*
 * Converts colors to and from #RRGGBB hex strings. Reading also accepts #AARRGGBB but skips the
 * alpha pair.
 */
using System;

namespace Eltador.Sketchup.Plugin.Export
{
	public static class ColorSerializer
	{
		public static string FromColor(SerializedColor color)
			=> $"#{color.R:X2}{color.G:X2}{color.B:X2}";

		public static SerializedColor ToColor(string value)
		{
			try
			{
				// Any other length, a missing '#' or a non-hex digit yields default instead of
				// throwing, e.g. "#FF8000" gives R 255, G 128, B 0.
				return value switch
				{
					//#RRGGBB
					{Length: 7} when value[0] == '#' => new SerializedColor(ParseHexByte(value, 1), ParseHexByte(value, 3), ParseHexByte(value, 5)),

					//#AARRGGBB
					{Length: 9} when value[0] == '#' => new SerializedColor(ParseHexByte(value, 3), ParseHexByte(value, 5), ParseHexByte(value, 7)),

					_ => default,
				};
			}
			catch
			{
				return default;
			}
		}

		private static int ParseHexChar(char c)
			=> c switch
			{
				>= '0' and <= '9' => c - '0',
				>= 'a' and <= 'f' => c - 'a' + 10,
				>= 'A' and <= 'F' => c - 'A' + 10,
				_ => throw new FormatException("Invalid hex character color"),
			};

		private static byte ParseHexByte(string str, int offset)
			=> (byte)(ParseHexChar(str[offset]) * 0x10 + ParseHexChar(str[offset + 1]));
	}
}
