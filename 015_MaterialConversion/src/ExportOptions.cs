/*
 * Fixed export settings: original colors and CAD input during export are off, and the scene name
 * is read from Sollavex.Scene_Name.
 */
using Eltador.Localization;

namespace MaterialConversion
{
	public class ExportOptions : ConfigService
	{
		public bool UseOriginalColors => false;

		public string SceneName => Sollavex.Scene_Name;

		public bool AllowCadInputDuringExport => false;
	}
}
