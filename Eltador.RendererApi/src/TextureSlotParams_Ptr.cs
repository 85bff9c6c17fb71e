using GlmSharp;
using System;
using System.Runtime.CompilerServices;

namespace Eltador.RendererApi
{
	/// <summary>
	/// Native representation of <see cref="TextureSlotParams"/>.
	/// Instead of containing a string, it holds a byte pointer. Use it
	/// as a temporary struct while pinning the original object.
	/// </summary>
	[Serializable]
	public ref struct TextureSlotParams_Ptr
	{
		public unsafe byte* File;
		public mat3 Transformation;
		public bool IsInverted;
		public float Brightness;
		public TextureSlotParams.SlotSource Source;
		public TextureSlotParams.WcsType wcsType;

		/// <summary>
		/// Every field is copied except the file string, which is replaced by the caller's pointer.
		/// That pointer must stay pinned while this ref struct is in use.
		/// </summary>
		public unsafe TextureSlotParams_Ptr(in TextureSlotParams original, byte* file_fixed)
		{
			this.File = file_fixed;
			this.Transformation = original.Transformation;
			this.IsInverted = original.IsInverted;
			this.Brightness = original.Brightness;
			this.Source = original.Source;
			this.wcsType = original.wcsType;
		}
	}
}
