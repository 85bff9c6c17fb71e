/*
 * Wraps a native face handle and exposes its back material and an implicit conversion to
 * DrawingElement, both done by calls into the SketchUp C API.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct Face2
	{
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern Entity SUFaceToEntity(Face2 face);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern DrawingElement SUFaceToDrawingElement(Face2 face);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUFaceGetFrontMaterial(Face2 face, out Material material);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUFaceGetBackMaterial(Face2 face, out Material material);

		public nint Handle { get => m_handle; set => m_handle = value; }

		/// <summary>
		/// The conversion is native. Assigning a Face2 where a DrawingElement is expected makes a
		/// call and yields the value the native function returns, not a reinterpretation of this
		/// struct's field.
		/// </summary>
		public static implicit operator DrawingElement(Face2 face)
		{
			return SUFaceToDrawingElement(face);
		}

		public Material BackMaterial
		{
			get
			{
				SUFaceGetBackMaterial(this, out var material);
				return material;
			}
		}
	}
}
