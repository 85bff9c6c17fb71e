using System;
using System.Runtime.CompilerServices;

namespace Eltador.RendererApi
{
	/// <summary>
	/// Native representation of <see cref="TextureParams"/>.
	/// Instead of containing a string, it holds a byte pointer. Use it
	/// as a temporary struct while pinning the original object.
	/// </summary>
	[Serializable]
	public ref struct TextureParams_Ptr
	{
		/// <summary>
		/// The four slots are in fixed order. Each holds a pinned file pointer, so this ref struct
		/// must not outlive those pins.
		/// </summary>
		public TextureSlotParams_Ptr DiffuseTexture;
		public TextureSlotParams_Ptr BumpTexture;
		public TextureSlotParams_Ptr RoughnessTexture;
		public TextureSlotParams_Ptr MaskTexture;

	}
}
