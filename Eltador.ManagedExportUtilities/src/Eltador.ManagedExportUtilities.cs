using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Eltador
{
  public static class ManagedExportUtilities
  {
    unsafe public static void OverwriteExportedMethodWithInteger(string methodName, uint value)
    {
      IntPtr module;
      // Flag 2 leaves the module's reference count unchanged, so no FreeLibrary call is owed
      // afterwards.
      if (!Kernel32.GetModuleHandleEx(
        2u,
        Assembly.GetEntryAssembly().ManifestModule.Name,
        out module))
      {
        throw new Win32Exception(Marshal.GetLastWin32Error(), "GetModuleHandleEx");
      }

      IntPtr export = Kernel32.GetProcAddress(module, methodName);
      if (export == IntPtr.Zero)
      {
        throw new MissingMethodException("Could not locate a win32 export called '" + methodName + "' on " + Assembly.GetEntryAssembly().FullName, new Win32Exception(Marshal.GetLastWin32Error()));
      }

      uint oldProtect;
      // Makes the four bytes of the uint read-write (PAGE_READWRITE), since export data usually
      // sits in read-only pages and the write below would otherwise fault.
      if (!Kernel32.VirtualProtect(export, 4u, 4u, out oldProtect))
      {
        throw new Win32Exception(Marshal.GetLastWin32Error(), "VirtualProtect");
      }

      uint* address = (uint*)export.ToPointer();
      *address = value;
      // Puts back the protection that was saved before the write.
      Kernel32.VirtualProtect(export, 4u, oldProtect, out oldProtect);
    }
  }
}
