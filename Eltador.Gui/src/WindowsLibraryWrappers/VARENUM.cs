namespace Eltador.Gui.WindowsLibraryWrappers
{
	/// <summary>
	/// Value types of a <see cref="PROPVARIANT" /> (wtypes.h), the ones used here.
	/// </summary>
	internal enum VARENUM : ushort
	{
		VT_EMPTY = 0,
		VT_BOOL = 11,
		VT_LPWSTR = 31,
	}
}
