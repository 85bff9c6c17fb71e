/*
 * Version reader for the plugin that supplies a product label, reads the first line of a version
 * file in the installation's binaries folder, and passes through the tool host's settings value.
 */
using System.IO;

namespace LightEditing
{
	public class PluginVersionReader : VersionReaderBase
	{
		private readonly ToolHost toolHost;
		private readonly InstallationLayout installationLayout;

		public PluginVersionReader(ToolHost toolHost, InstallationLayout installationLayout)
		{
			this.toolHost = toolHost;
			this.installationLayout = installationLayout;
		}

		public string ProductLabel
		{
			get
			{
				return StringTable.GetString2(8944);
			}
		}

		public string ReadVersionLine()
		{
			// Any exception while opening or reading returns a fixed fallback string, and an empty
			// file makes ReadLine return null.
			try
			{
				using (var reader = new StreamReader(Path.Combine(installationLayout.PathToBinaries, StringTable.GetString2(8992))))
				{
					return reader.ReadLine();
				}
			}
			catch
			{
				return StringTable.GetString2(9015);
			}
		}

		public string GetSettingsValue()
		{
			return toolHost.SettingsValue;
		}
	}
}
