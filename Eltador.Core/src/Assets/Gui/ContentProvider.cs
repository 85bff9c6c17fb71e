using System;
using System.Linq;

namespace Eltador.Assets.Gui
{
	/// <summary>
	///		The content provider denotes where an asset originally comes from. Can be used for contextual information where to
	///		retrieve more information from.
	/// </summary>
	[Serializable]
	public enum ContentProvider
	{
		/// <summary>
		///		The content provider is Eltador.
		/// </summary>
		Eltador = 0,

		/// <summary>
		///		The content provider is an external provider provided by an extension.
		/// </summary>
		External = 2,

		/// <summary>
		///		The content provider is Evermotion;
		/// </summary>
		Evermotion = 10
	}
}
