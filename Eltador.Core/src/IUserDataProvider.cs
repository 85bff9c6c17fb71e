namespace Eltador
{
	/// <summary>
	/// Allows generic access to various fields concerning anyonymous user identification.
	/// </summary>
	public interface IUserDataProvider
	{
		/// <summary>
		/// Gets the unique id of the current user.
		/// </summary>
		string CustomerId { get; }

		/// <summary>
		/// Gets the unique anonymous id of the current user for panorama usage. 
		/// Only be used to connect to a sdk which is out of our own user management, i.e. panorama
		/// </summary>
		string UserIdForPanorama { get; }

		/// <summary>
		/// Gets the unique anonymous id of the current user for web export only 
		/// Only be used to connect to a sdk which is out of our own user management, i.e. Poly
		/// </summary>
		string UserIdForWebExport { get; }
	}
}
