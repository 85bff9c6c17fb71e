namespace Eltador.CustomAssetEditor
{
	public partial class CustomAssetEditorHostVersionReader
	{
		#region Methods
		/// <summary>
		/// The editor hosts the renderer itself, so its version is the editor's: "CustomAssetEditor &lt;assembly version&gt;".
		/// </summary>
		public string ReadHostVersion()
		{
			return $"{HostName} {typeof(CustomAssetEditorHostVersionReader).Assembly.GetName().Version}";
		}
		#endregion
	}
}
