using GlmSharp;
using System;
using System.Buffers;
using System.Linq;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
	/// <summary>
	/// Helper class for holding eltador's rendering. Manages the memory of the buffers.
	/// Construct from width and height in constructor, specifying to enable additional layers.
	/// See <see cref="IEltadorHeadlessApi.StartHostMemoryScreenshotCapturing"/> for more details.
	/// </summary>
	public sealed class LayeredHostMemory : IDisposable
	{
		/// <summary>
		/// The used image size.
		/// </summary>
		public readonly vec2 imageSize; // Just useful for bundling.
		public readonly ReadOnlyMemory<byte> sceneRGBA;
		/// <summary>
		/// If additional layers were enabled, this will point to alpha channel memory.
		/// Otherwise this buffer will be empty.
		/// </summary>
		public readonly ReadOnlyMemory<byte> alpha;
		/// <summary>
		/// If additional layers were enabled, this will point to depth memory.
		/// Otherwise, this buffer will be empty.
		/// </summary>
		public readonly ReadOnlyMemory<byte> depth;
		/// <summary>
		/// If additional layers were enabled, this will point to material ID (exposed string) memory.
		/// Otherwise, this buffer will be empty.
		/// </summary>
		public readonly ReadOnlyMemory<byte> materialId;
		/// <summary>
		/// If additional layers were enabled, this will point to object ID (Revit-scene-internal string) memory.
		/// Otherwise, this buffer will be empty.
		/// </summary>
		public readonly ReadOnlyMemory<byte> objectId;
		private NativeMemory nativeStruct;

		private Action DisposeBuffers;

		/// <summary>
		/// Allocate layered rendering memory.
		/// </summary>
		public LayeredHostMemory(int width, int height, bool enableAdditionalLayers)
		{
			imageSize = new vec2(width, height);
			// RGBA takes 4 bytes per pixel, so 1920x1080 gives 8,294,400 bytes. width * height * 4
			// is computed in unchecked int arithmetic.
			sceneRGBA = new byte[width * height * 4];
			if (enableAdditionalLayers)
			{
				// Alpha and depth take one byte per pixel and the two ID layers take four. Without
				// the flag these fields stay default, which means empty, and pinning them yields
				// null pointers.
				alpha = new byte[width * height];
				depth = new byte[width * height];
				materialId = new byte[width * height * 4];
				objectId = new byte[width * height * 4];
			}
		}

		~LayeredHostMemory()
		{
			// The finalizer releases the pins if Dispose was never called.
			Dispose();
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// This releases every pin taken by AsNativeMemory. Clearing the delegate makes a
			// second Dispose a no-op. The cached nativeStruct is kept, so it must not be used
			// after Dispose.
			DisposeBuffers?.Invoke();
			DisposeBuffers = null;
		}

		/// <summary>
		/// Get a native pointer struct. MUST ONLY BE DISPOSED AFTER THE RENDERER SIGNALS COMPLETION!
		/// </summary>
		public unsafe NativeMemory AsNativeMemory
		{
			get
			{
				// The buffers are pinned once and cached, so repeated reads return the same
				// pointers without adding pins.
				if (nativeStruct is null)
				{
					nativeStruct = new NativeMemory()
					{
						rgba = PinBuffer(sceneRGBA),
						alpha = PinBuffer(alpha),
						depth = PinBuffer(depth),
						materialId = PinBuffer(materialId),
						objectId = PinBuffer(objectId)
					};
				}
				return nativeStruct;
			}
		}

		private unsafe void* PinBuffer(ReadOnlyMemory<byte> buffer)
		{
			var pin = buffer.Pin();
			// Each pin's release is chained into DisposeBuffers, and the buffers stay fixed in
			// memory until that delegate runs.
			DisposeBuffers += pin.Dispose;
			return pin.Pointer;
		}

		/// <summary>
		/// Native pointer struct. MUST ONLY BE DISPOSED AFTER THE RENDERER SIGNALS COMPLETION!
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class NativeMemory
		{
			/// <summary>
			/// The layout is sequential, so field order must match the struct the renderer reads.
			/// </summary>
			public unsafe void* rgba;
			public unsafe void* alpha;
			public unsafe void* depth;
			public unsafe void* materialId;
			public unsafe void* objectId;
		}
	}
}
