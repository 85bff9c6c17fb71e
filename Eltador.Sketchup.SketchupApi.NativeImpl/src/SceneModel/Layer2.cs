/*
 * Wraps a native layer handle, reading its name and visibility through the SketchUp C API and
 * converting implicitly to Entity.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct Layer2
	{
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern Entity SULayerToEntity(Layer2 layer);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SULayerGetName(Layer2 self, ref SketchUpString name);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SULayerGetVisibility(Layer2 self, out bool isVisible);

		public nint Handle { get => m_handle; set => m_handle = value; }

		public static implicit operator Entity(Layer2 layer)
		{
			return SULayerToEntity(layer);
		}

		public string Name
		{
			get
			{
				// The native call writes into a string object created here. The finally block
				// releases it even if ToString throws, so each Name read creates and frees one
				// native string.
				var name = SketchUpString.Create();
				try
				{
					SULayerGetName(this, ref name);
					return name.ToString();
				}
				finally
				{
					name.Release();
				}
			}
		}

		public bool IsVisible
		{
			get
			{
				SULayerGetVisibility(this, out bool isVisible);
				return isVisible;
			}
		}
	}
}
