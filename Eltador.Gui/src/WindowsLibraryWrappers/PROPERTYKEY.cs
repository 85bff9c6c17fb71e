using System;
using System.Runtime.InteropServices;

#pragma warning disable SA1313, SA1202

namespace Eltador.Gui.WindowsLibraryWrappers
{
	/// <summary>
	/// Unique identifier for a Shell property.
	/// </summary>
	[StructLayout (LayoutKind.Sequential, Pack = 4)]
	internal readonly struct PROPERTYKEY
	{
		/// <summary>
		/// A GUID that, with <see cref="PID"/> uniquely identifies a
		/// Shell property.
		/// </summary>
		public readonly Guid FMTID;

		/// <summary>
		/// An integer that, with <see cref="FMTID"/> uniquely identifies a
		/// Shell property.
		/// </summary>
		public readonly uint PID;

		/// <summary>
		/// Sequential layout with Pack = 4 gives a 16-byte FMTID followed by a 4-byte PID, 20 bytes
		/// in all.
		/// </summary>
		public PROPERTYKEY (Guid fmtid, uint pid)
		{
			this.FMTID = fmtid;
			this.PID = pid;
		}
	}
}
