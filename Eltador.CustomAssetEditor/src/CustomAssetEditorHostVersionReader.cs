/*
 * Implements IHostVersionReader with the host name fixed as "CustomAssetEditor".
 */
using Eltador.Common;

namespace Eltador.CustomAssetEditor
{
	public partial class CustomAssetEditorHostVersionReader : IHostVersionReader
	{
		#region Properties
		public string HostName => "CustomAssetEditor";
		#endregion
	}
}
