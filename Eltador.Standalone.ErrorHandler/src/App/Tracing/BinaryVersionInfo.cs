/*
 * Reads the first line of a file under the binaries folder given by the injected path provider,
 * and returns string-table text instead when opening or reading throws.
 */
using System.IO;

namespace App.Tracing
{
	internal class BinaryVersionInfo : IVersionInfo
	{
		private readonly IBinaryPathProvider pathProvider;
		public BinaryVersionInfo(IBinaryPathProvider binaryPathProvider)
		{
			pathProvider = binaryPathProvider;
		}
		public string Prefix
		{
			get
			{
				return StringTable.c0145ca9b6cc4ef45e0c031b116e858d6(1);
			}
		}
		public string ReadFirstLine()
		{
			try
			{
				StreamReader reader = new StreamReader(Path.Combine(pathProvider.PathToBinaries, StringTable.c0145ca9b6cc4ef45e0c031b116e858d6(59)));
				try
				{
					return reader.ReadLine();
				}
				finally
				{
					if (reader != null)
					{
						reader.Dispose();
					}
				}
			}
			catch
			{
				return StringTable.c0145ca9b6cc4ef45e0c031b116e858d6(82);
			}
		}
		public string GetDisplayText()
		{
			// On an empty file ReadLine gives null, which concatenation treats as empty, so only
			// the leading text remains.
			return StringTable.c0145ca9b6cc4ef45e0c031b116e858d6(175) + ReadFirstLine();
		}
	}
}
