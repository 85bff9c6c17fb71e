/*
 * Mirrors a navigator item record with fixed-size character and byte buffers. The layout
 * marshaller named in its attribute converts it to and from its native layout. Name gives string
 * access to the private 256-character buffer.
 */
using Eltador.Marshaling;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi
{
	[Serializable]
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<API_NavigatorItem, Marshaling.NativeLayout.API_NavigatorItem>))]
	public struct API_NavigatorItem
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		private char[] uName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] uAutoTextedName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
		public byte[] uiId;

		public Guid guid;

		public API_DatabaseInfo db;

		public short floorNum;

		public short vType;

		public API_CutPlanePlanConn intendedPlanConn;

		public Guid camId;

		public API_NavigatorMapID mapId;

		public API_NavigatorItemTypeID itemType;

		public Guid guid2;

		public int owner;

		public Bool customName;

		public Bool customUiId;

		public Bool isIndependent;

		public string Name
		{
			get
			{
				// The buffer is null-padded, so trailing nulls are stripped; "Floor" stored in 256
				// slots reads back as "Floor".
				return new string(uName).TrimEnd('\0');
			}
			set
			{
				char[] array = value.ToCharArray();
				// Pads with nulls to exactly 256 characters, or truncates a longer value to 256.
				Array.Resize(ref array, 256);
				uName = array;
			}
		}
	}
}
