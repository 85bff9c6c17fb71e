/*
 * Wraps a native handle passed to the SketchUp group functions, such as the elements returned by
 * Entities.GetGroups. It offers implicit conversions to DrawingElement and ComponentInstance, each
 * done by a native call.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct NativeReference
	{
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern Entity SUGroupToEntity(NativeReference group);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern DrawingElement SUGroupToDrawingElement(NativeReference group);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ComponentInstance SUGroupToComponentInstance(NativeReference group);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUGroupGetName(NativeReference self, ref SketchUpString name);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUGroupGetTransform(NativeReference self, out Transformation transform);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUGroupGetEntities(NativeReference self, out Entities entities);

		public nint Handle { get => m_handle; set => m_handle = value; }

		public static implicit operator DrawingElement(NativeReference group)
		{
			return SUGroupToDrawingElement(group);
		}

		/// <summary>
		/// Converting to ComponentInstance lets a group be handled by code written for component
		/// instances. The result is the handle the native function returns, not a copy of this
		/// struct's field.
		/// </summary>
		public static implicit operator ComponentInstance(NativeReference group)
		{
			return SUGroupToComponentInstance(group);
		}
	}
}
