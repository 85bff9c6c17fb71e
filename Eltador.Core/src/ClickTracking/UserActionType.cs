namespace Eltador.ClickTracking
{
	/// <summary>
	/// Enumerations on action types.
	/// </summary>
	/// <remarks>
	/// When adding new types here also update the enumeration into the database.
	/// </remarks>
	public enum UserActionType
	{
		/// <summary>
		/// Click
		/// </summary>
		Click = 0,
		/// <summary>
		/// Window
		/// </summary>
		Window = 1,
		/// <summary>
		/// Setting
		/// </summary>
		Setting = 2,
		/// <summary>
		/// Hotkey
		/// </summary>
		Hotkey = 3,
		/// <summary>
		/// Command
		/// </summary>
		Command = 4,
		/// <summary>
		/// App Startup
		/// </summary>
		Startup = 5,
		/// <summary>
		/// Export
		/// </summary>
		Export = 6,
		/// <summary>
		/// Asset placement
		/// </summary>
		AssetPlacement = 7,

		/// <summary>
		/// Material library
		/// </summary>
		MaterialLibraryImport = 8,

		/// <summary>
		/// Used when the input device is set to a new device
		/// </summary>
		InputDeviceChange = 9,

		/// <summary>
		/// Used when the account is login, logout or resume
		/// </summary>
		Account = 10,

		/// <summary>
		/// The collaboration mode
		/// </summary>
		CollaborationMode = 11,

		/// <summary>
		/// A collaboration issue was created.
		/// </summary>
		CollaborationIssueCreated = 12,

		/// <summary>
		/// The collaboration source was changed.
		/// </summary>
		CollaborationSourceChanged = 13
	}
}
