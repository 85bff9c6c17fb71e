using System;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;

namespace Eltador.RendererApi
{
	/// <summary>
	/// Provides the native window creation API as a static class
	/// </summary>
	/// <remarks>
	/// The API is provided statically to make sure the handling of the ELTADOR_INSTANCE object is correct:
	/// only one The renderer instance can exist at any time, and the reference needs to be propagated in any further calls
	/// </remarks>
	public static class EltadorNativeWindowApi
	{
		/// <summary>
		/// .Net-Struct containing SDK parameters
		/// </summary>
		/// <remarks>
		/// This follows the actual SDK layout for 64 bit alignment!
		/// In order to improve readability, reference to the original layout are inserted as comments
		/// </remarks>
		public struct EltadorEmbeddedWindowInitParams_Native
		{
			/// <summary>
			/// I1 makes each bool a single byte. Default struct marshaling would use four bytes and
			/// shift the later fields.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool IsStandalone;
			[MarshalAs(UnmanagedType.I1)]
			public bool EnableRpc;
			[MarshalAs(UnmanagedType.I1)]
			public bool EnableVideoPathEditor;
			public HostApplication HostApplication;
			/// <summary>
			/// LPUTF8Str creates a temporary zero-terminated UTF-8 copy that lives only for the
			/// call, so native code must copy it.
			/// </summary>
			[MarshalAs(UnmanagedType.LPUTF8Str)]
			public string WorkingDirectory;
			[MarshalAs(UnmanagedType.LPUTF8Str)]
			public string BaseDirectoryWriteable;
			/// <summary>
			/// This is a raw pointer with a separate count. The caller builds the native array and
			/// must keep it valid for the call.
			/// </summary>
			public IntPtr PreInitCommands;
			public int PreInitCommandsCount;
		}

		/// <summary>
		/// .Net struct for SDK parameters. Unsafe pointers are replaced by .NET friendly types
		/// </summary>
		public struct EltadorEmbeddedWindowInitParams
		{
			/// <summary>
			/// The native struct's BaseDirectoryWriteable has no counterpart here, so conversion
			/// must fill it separately.
			/// </summary>
			public bool IsStandalone;
			public bool EnableRpc;
			public bool EnableVideoPathEditor;
			public HostApplication HostApplication;
			public string WorkingDirectory;
			public string[] PreInitCommands;
		}

		/// <summary>
		/// CharSet.Ansi does not affect the struct's string fields, which carry their own
		/// MarshalAs.
		/// </summary>
		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_StartRenderer(
			IntPtr eltadorApiInstance,
			ref EltadorEmbeddedWindowInitParams_Native initParams,
			out IntPtr eltadorInstance,
			// native callbacks
			EltadorAPI.EltadorCallbackOnCloseExt onClose,
			EltadorAPI.EltadorCallbackProcRendererErrorExt rendererErrorCallback,
			IntPtr parentWindowHandle, IntPtr userInfo,
			// geometry parameters
			int x, int y, int width, int height,
			// libEWAPI callbacks
			ref EltadorEmbeddedWindowCallbacks windowCallbacks);

		/// <summary>
		/// Delegates passed to native code must stay referenced by the caller for as long as native
		/// code may invoke them.
		/// </summary>
		public delegate void EltadorEmbeddedWindowCallback_EltadorInitialized(IntPtr userInfo, EltadorResult result);
		/// <summary>
		/// Without MarshalAs, these bool parameters marshal as 4-byte values, unlike the I1 fields
		/// above.
		/// </summary>
		public delegate void EltadorEmbeddedWindowCallback_FocusChange(IntPtr userInfo, bool focus);
		public delegate void EltadorEmbeddedWindowCallback_MinimizeChange(IntPtr userInfo, bool minimize);
		
		public struct EltadorEmbeddedWindowCallbacks
		{
			public EltadorEmbeddedWindowCallback_EltadorInitialized OnInitialized;
			public EltadorEmbeddedWindowCallback_FocusChange OnFocusChange;
			public EltadorEmbeddedWindowCallback_MinimizeChange OnMinimizeChange;
		}

		/// <summary>
		/// This has the same signature as EltadorEmbeddedWindow_StartRenderer; only the entry
		/// point differs.
		/// </summary>
		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_StartRenderer2(
			IntPtr eltadorApiInstance,
			ref EltadorEmbeddedWindowInitParams_Native initParams,
			out IntPtr eltadorInstance,
			// native callbacks
			EltadorAPI.EltadorCallbackOnCloseExt onClose,
			EltadorAPI.EltadorCallbackProcRendererErrorExt rendererErrorCallback,
			IntPtr parentWindowHandle, IntPtr userInfo,
			// geometry parameters
			int x, int y, int width, int height,
			// libEWAPI callbacks
			ref EltadorEmbeddedWindowCallbacks windowCallbacks);

		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_GetNativeWindowHandle(IntPtr eltadorInstance, out IntPtr windowHandle);

		/// <summary>
		/// The position is signed and the size unsigned, so negative x or y passes through as
		/// given.
		/// </summary>
		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_SetWindowRect(IntPtr eltadorInstance, int x, int y, uint width, uint height);

		/// <summary>
		/// The instance is passed by ref, so native code can overwrite the caller's handle
		/// variable.
		/// </summary>
		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_Uninitialize(ref IntPtr eltadorInstance);

		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_TriggerFocusChanged(IntPtr eltadorInstance, bool focus);

		[DllImport("Eltador.WindowApi", CharSet = CharSet.Ansi)]
		public static extern EltadorResult EltadorEmbeddedWindow_TriggerMinimizeChanged(IntPtr eltadorInstance, bool minimize);
	}

	/// <summary>
	/// Code for the designated host application. Required when the visual style
	/// of the UI should be adjusted
	/// </summary>
	public enum HostApplication
	{
		/// <summary>
		/// Values are numbered by position from 0, so inserting or reordering members changes the
		/// numbers native code receives.
		/// </summary>
		UNKNOWN = 0,
		REVIT,
		SKETCHUP,
		RHINO,
		ARCHICAD,
		SOLLAVEX,
		SDK,
		ELTADOR_CLIENT,
		HOSTED_STANDALONE,
		TOOLING,
		CLOUDSTREAMHOST,
		TEST,
	}
}
