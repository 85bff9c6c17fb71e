/*
 * Wraps shell32 calls that read and write the Windows app user model ID, either for the whole
 * process or for one window through its shell property store, and that set a window's
 * prevent-pinning flag. Each per-window call opens the store, uses it once and releases it in a
 * finally block, while Verify turns failing HRESULTs into exceptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Eltador.Gui.WindowsLibraryWrappers
{
	public static class AppUserModel
	{
		// Well-known E_FAIL value
		private const int E_FAIL = -0x7FFFBFFB;

		[DllImport ("shell32")]
		private static extern int SHGetPropertyStoreForWindow ([In] IntPtr hwnd, in Guid riid, [MarshalAs (UnmanagedType.Interface)] out IPropertyStore ppv);

		[DllImport ("shell32", CharSet = CharSet.Unicode)]
		private static extern int GetCurrentProcessExplicitAppUserModelID (out string id);

		[DllImport ("shell32", CharSet = CharSet.Unicode)]
		private static extern int SetCurrentProcessExplicitAppUserModelID ([In] string id);

		private static readonly Guid AppUserModelKeyId = new Guid ("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3");
		private static readonly PROPERTYKEY PKEY_AppUserModel_ID = new PROPERTYKEY (AppUserModelKeyId, 5);
		private static readonly PROPERTYKEY PKEY_AppUserModel_PreventPinning = new PROPERTYKEY (AppUserModelKeyId, 9);

		public static string CurrentProcessExplicitAppUserModelID
		{
			get
			{
				var errorCode = GetCurrentProcessExplicitAppUserModelID (out string id);
				// E_FAIL is read as "no explicit ID set" and yields null rather than an exception;
				// any other failure code still throws through Verify.
				if (errorCode == E_FAIL)
				{
					return null;
				}

				Verify (errorCode);
				return id;
			}

			set => Verify (SetCurrentProcessExplicitAppUserModelID (value));
		}

		[SuppressMessage ("ReSharper", "UseIndexedProperty")]
		[SuppressMessage ("ReSharper", "UseIndexerWithSetAccessorOnly.2")]
		public static void DisablePinning (IntPtr hwnd)
		{
			var propertyStore = GetPropertyStore (hwnd);
			try
			{
				propertyStore.SetValue (PKEY_AppUserModel_PreventPinning, PROPVARIANT.BooleanTrue);
			}
			finally
			{
				Marshal.ReleaseComObject (propertyStore);
			}
		}

		[SuppressMessage ("ReSharper", "UseIndexedProperty")]
		public static string GetId (IntPtr hwnd)
		{
			var propertyStore = GetPropertyStore (hwnd);
#pragma warning disable SA1313
			PROPVARIANT propVar;
#pragma warning restore SA1313
			try
			{
				propertyStore.GetValue (PKEY_AppUserModel_ID, out propVar);
			}
			finally
			{
				Marshal.ReleaseComObject (propertyStore);
			}

			// Builds a managed string from the wide-string pointer the store put in pwszVal; a
			// null pointer gives null.
			return Marshal.PtrToStringUni (propVar.pwszVal);
		}

		[SuppressMessage ("ReSharper", "UseIndexerWithSetAccessorOnly.1")]
		public static void SetId (IntPtr hwnd, string id)
		{
			// With a null id the property is written as PROPVARIANT.Null and unmanagedId stays
			// IntPtr.Zero, which FreeCoTaskMem accepts, so the finally block needs no check.
			var unmanagedId = IntPtr.Zero;
			var propVar = PROPVARIANT.Null;
			if (id != null)
			{
				unmanagedId = Marshal.StringToCoTaskMemUni (id);
				propVar = new PROPVARIANT
				{
					varType = VARENUM.VT_LPWSTR,
					pwszVal = unmanagedId,
				};
			}

			var propertyStore = GetPropertyStore (hwnd);
			try
			{
				propertyStore.SetValue (PKEY_AppUserModel_ID, propVar);
			}
			finally
			{
				Marshal.ReleaseComObject (propertyStore);
				// The buffer is freed only after SetValue returns, because the PROPVARIANT holds
				// just a pointer to it.
				Marshal.FreeCoTaskMem (unmanagedId);
			}
		}

		private static IPropertyStore GetPropertyStore (IntPtr hwnd)
		{
			var receivingPropertyStore = hwnd;
			var iidProperyStore = typeof (IPropertyStore).GUID;
			Verify (SHGetPropertyStoreForWindow (receivingPropertyStore, in iidProperyStore, out var propertyStore));
			return propertyStore;
		}

		private static void Verify (int hResult)
		{
			// GetExceptionForHR returns null for success codes, so only failing HRESULTs throw.
			var exception = Marshal.GetExceptionForHR (hResult);
			if (exception != null)
			{
				throw exception;
			}
		}
	}
}
