/*
 * Wraps a native material handle and reads its name, color, texture, opacity settings and type
 * through the SketchUp C API, with one native call per property read. Each getter returns the out
 * value the native function writes, so results are not cached and reflect the material at the time
 * of the read. The implicit Entity conversion lets a material be used where the ID and attribute
 * dictionaries of Entity are wanted.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct Material
	{
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern Entity SUMaterialToEntity(Material material);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetName(Material self, ref SketchUpString name);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetColor(Material self, out Color color);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetTexture(Material self, out Texture texture);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetOpacity(Material material, out double opacity);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetUseOpacity(Material self, out bool useOpacity);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUMaterialGetType(Material self, out TriState materialType);

		public nint Handle { get => m_handle; set => m_handle = value; }

		public static implicit operator Entity(Material material)
		{
			return SUMaterialToEntity(material);
		}

		public string Name
		{
			get
			{
				// This follows the same create, fill, convert and release sequence as Layer2.Name:
				// the native string must exist before the call and is freed in the finally block.
				var name = SketchUpString.Create();
				try
				{
					SUMaterialGetName(this, ref name);
					return name.ToString();
				}
				finally
				{
					name.Release();
				}
			}
		}

		public Color Color
		{
			get
			{
				SUMaterialGetColor(this, out var color);
				return color;
			}
		}

		/// <summary>
		/// The Texture comes back as a handle written by the native call, so its meaning depends on
		/// what the native side stores for this material.
		/// </summary>
		public Texture Texture
		{
			get
			{
				SUMaterialGetTexture(this, out var texture);
				return texture;
			}
		}

		public double Opacity
		{
			get
			{
				SUMaterialGetOpacity(this, out var opacity);
				return opacity;
			}
		}

		public bool UseOpacity
		{
			get
			{
				SUMaterialGetUseOpacity(this, out var useOpacity);
				return useOpacity;
			}
		}

		public TriState Type
		{
			get
			{
				SUMaterialGetType(this, out var materialType);
				return materialType;
			}
		}
	}
}
