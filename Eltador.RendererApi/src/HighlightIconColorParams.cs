/*
 * Holds one color plus flags choosing whether it applies to the outline, icon or fill; each flag
 * marshals as a single byte.
 */
using GlmSharp;
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct HighlightIconColorParams
	{
		public vec4 Color;
		[MarshalAs(UnmanagedType.U1)]
		public bool setOutlineColor;
		[MarshalAs(UnmanagedType.U1)]
		public bool setIconColor;
		[MarshalAs(UnmanagedType.U1)]
		public bool setFillColor;
    }
}
