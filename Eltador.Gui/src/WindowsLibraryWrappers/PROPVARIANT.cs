using System;
using System.Runtime.InteropServices;

#pragma warning disable SA1307, SA1313

namespace Eltador.Gui.WindowsLibraryWrappers
{
	/// <summary>
	/// The Shell's tagged property value (propidl.h), reduced to the cases the window property
	/// store is used with: empty, a boolean and a wide string.
	/// </summary>
	[StructLayout (LayoutKind.Explicit)]
	internal struct PROPVARIANT
	{
		[FieldOffset (0)]
		public VARENUM varType;

		/// <summary>
		/// VT_BOOL value: -1 is true, 0 is false.
		/// </summary>
		[FieldOffset (8)]
		public short boolVal;

		[FieldOffset (8)]
		public IntPtr pwszVal;

		/// <summary>
		/// Keeps the union at its native size (two pointers) on 64-bit processes.
		/// </summary>
		[FieldOffset (16)]
		private IntPtr unionPadding;

		public static PROPVARIANT Null => new PROPVARIANT { varType = VARENUM.VT_EMPTY };

		public static PROPVARIANT BooleanTrue => new PROPVARIANT { varType = VARENUM.VT_BOOL, boolVal = -1 };
	}
}
