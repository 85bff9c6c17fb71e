namespace Eltador.BasicTypes
{
	/// <summary>
	/// Describes which material definition is used.
	/// </summary>
	public enum MaterialSelection
	{
		/// <summary>
		/// Explicit values keep stored or serialized selections stable.
		/// </summary>
		APPEARANCE = 0,
		GRAPHICS = 1
	}
}
