// Stands in for the CsWin32-generated declarations (Windows.Win32.Foundation) that Eltador.Platform and Eltador use;
// the generator is not served here. Only the members the callers use are declared.
using global::System;
using global::System.Runtime.InteropServices;

namespace Windows.Win32.Foundation
{
    /// <summary>A Win32 BOOL: zero is false, anything else is true.</summary>
    public readonly struct BOOL
    {
        public readonly int Value;

        public BOOL(int value) => Value = value;

        public static implicit operator bool(BOOL value) => value.Value != 0;

        public static implicit operator BOOL(bool value) => new BOOL(value ? 1 : 0);
    }

    /// <summary>A kernel object handle.</summary>
    public readonly struct HANDLE
    {
        public readonly nint Value;

        public HANDLE(nint value) => Value = value;

        public static explicit operator nint(HANDLE value) => value.Value;

        public static explicit operator HANDLE(nint value) => new HANDLE(value);
    }

    /// <summary>A window handle.</summary>
    public readonly struct HWND : IEquatable<HWND>
    {
        public readonly nint Value;

        public HWND(nint value) => Value = value;

        public static HWND Null => default;

        /// <summary>The parent that makes CreateWindowEx create a message-only window.</summary>
        public static HWND HWND_MESSAGE => new HWND(-3);

        public static implicit operator nint(HWND value) => value.Value;

        public static explicit operator HWND(nint value) => new HWND(value);

        public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;

        public static bool operator !=(HWND left, HWND right) => left.Value != right.Value;

        public bool Equals(HWND other) => Value == other.Value;

        public override bool Equals(object obj) => obj is HWND other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }

    /// <summary>A module instance handle.</summary>
    public readonly struct HINSTANCE
    {
        public readonly nint Value;

        public HINSTANCE(nint value) => Value = value;

        public static implicit operator nint(HINSTANCE value) => value.Value;

        public static explicit operator HINSTANCE(nint value) => new HINSTANCE(value);
    }

    /// <summary>A pointer to a writable, zero-terminated UTF-16 string.</summary>
    public readonly unsafe struct PWSTR
    {
        public readonly char* Value;

        public PWSTR(char* value) => Value = value;

        public static explicit operator PWSTR(char* value) => new PWSTR(value);

        public static implicit operator char*(PWSTR value) => value.Value;

        /// <summary>The text up to the terminating zero, or null for a null pointer.</summary>
        public override string ToString() => Value == null ? null : new string(Value);
    }

    /// <summary>A pointer to a read-only, zero-terminated UTF-16 string.</summary>
    public readonly unsafe struct PCWSTR
    {
        public readonly char* Value;

        public PCWSTR(char* value) => Value = value;

        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

        public override string ToString() => Value == null ? null : new string(Value);
    }

    /// <summary>A COM/Win32 result code: negative values are failures.</summary>
    public readonly struct HRESULT
    {
        public readonly int Value;

        public HRESULT(int value) => Value = value;

        /// <summary>Throws the exception that matches a failing code; does nothing on success.</summary>
        public void ThrowOnFailure()
        {
            if (Value < 0)
            {
                Marshal.ThrowExceptionForHR(Value);
            }
        }
    }

    /// <summary>The result of a window procedure.</summary>
    public readonly struct LRESULT
    {
        public readonly nint Value;

        public LRESULT(nint value) => Value = value;

        public static implicit operator nint(LRESULT value) => value.Value;
    }

    /// <summary>The word parameter of a window message.</summary>
    public readonly struct WPARAM
    {
        public readonly nuint Value;

        public WPARAM(nuint value) => Value = value;

        public static implicit operator nuint(WPARAM value) => value.Value;

        public static implicit operator WPARAM(nuint value) => new WPARAM(value);
    }

    /// <summary>The long parameter of a window message.</summary>
    public readonly struct LPARAM
    {
        public readonly nint Value;

        public LPARAM(nint value) => Value = value;

        public static implicit operator nint(LPARAM value) => value.Value;

        public static implicit operator LPARAM(nint value) => new LPARAM(value);
    }

    /// <summary>Win32 error codes read by the callers.</summary>
    public enum WIN32_ERROR : uint
    {
        ERROR_BAD_EXE_FORMAT = 193,
        ERROR_EXE_MACHINE_TYPE_MISMATCH = 216,
    }
}
