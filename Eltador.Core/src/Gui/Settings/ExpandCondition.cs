namespace Eltador.Gui.Settings
{
	/// <summary>
	///		Denotes an expand condition
	/// </summary>
	public enum ExpandCondition
	{
		/// <summary>
		///		The setting is visible or active when the selected item is checked
		/// </summary>
		WHEN_CHECKED,

		/// <summary>
		///		The setting is visible or active when the selected item is not checked
		/// </summary>
		WHEN_UNCHECKED,

		/// <summary>
		///		The setting is always visible or active when the selected item has a value
		/// </summary>
		ALWAYS
	}
}
