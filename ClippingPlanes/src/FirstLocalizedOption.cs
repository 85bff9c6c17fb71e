/*
 * Defines a ToolCommand over EnvironmentSettings that adds only an English name, looked up from
 * the localized string table.
 */
using Rhino.PlugIns;

namespace ClippingPlanes
{
	public class FirstLocalizedOption : ToolCommand<EnvironmentSettings>
	{
		public override string EnglishName
		{
			get
			{
				return Strings.Get(3117);
			}
		}

		public FirstLocalizedOption(EnvironmentSettings settings, ExportContext context) : base(settings, context)
		{
		}
	}
}
