/*
 * Defines a ToolCommand over BackgroundSettings that adds only an English name, looked up from the
 * localized string table.
 */
using Rhino.PlugIns;

namespace ClippingPlanes
{
	public class SecondLocalizedOption : ToolCommand<BackgroundSettings>
	{
		public override string EnglishName
		{
			get
			{
				return Strings.Get(3156);
			}
		}

		public SecondLocalizedOption(BackgroundSettings settings, ExportContext context) : base(settings, context)
		{
		}
	}
}
