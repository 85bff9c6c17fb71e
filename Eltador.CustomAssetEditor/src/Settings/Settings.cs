using Eltador.Common;

namespace Eltador.CustomAssetEditor.Settings
{
	/// <summary>
	/// Non-user visible settings structure held in the settings file.
	/// </summary>
	public class Settings : ObservableObject
	{
		#region Properties
		/// <summary>
		/// Last open custom asset project.
		/// </summary>
		public string ProjectDirectory
		{
			get => _projectDirectory;
			set => SetProperty(ref _projectDirectory, value);
		}
		private string _projectDirectory;

		/// <summary>
		/// Last export directory.
		/// </summary>
		public string OutputDirectory
		{
			get => _outputDirectory;
			set => SetProperty(ref _outputDirectory, value);
		}
		private string _outputDirectory;
		#endregion

		#region Methods
		/// <summary>
		/// Creates a clone of this instance.
		/// </summary>
		public Settings Clone()
		{
			// Shallow copy is enough because both fields are immutable strings; change handlers
			// registered on the original may be shared with the copy.
			return (Settings)MemberwiseClone();
		}
		#endregion
	}
}
