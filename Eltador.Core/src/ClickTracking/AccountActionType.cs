namespace Eltador.ClickTracking
{
	/// <summary>
	/// Enumerations on account action types.
	/// </summary>
	/// <remarks>
	/// When adding new types here also update the enumeration into the database.
	/// </remarks>
	public enum AccountActionType
	{
		/// <summary>
		/// Login
		/// </summary>
		Login = 0,
		/// <summary>
		/// Logout
		/// </summary>
		Logout = 1,
		/// <summary>
		/// Resume
		/// </summary>
		Resume = 2,
	}
}
