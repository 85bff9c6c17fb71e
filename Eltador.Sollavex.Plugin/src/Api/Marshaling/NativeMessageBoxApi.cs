/*
 * Binds three native message boxes that take title and body char spans by reference; only
 * ShowQuestion returns a value, as a marshaling Bool.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeMessageBoxApi
{
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MessageBoxApi_Show")]
    public static extern void Show(in UnmanagedSpan<char> title, in UnmanagedSpan<char> body);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MessageBoxApi_ShowCritical")]
    public static extern void ShowCritical(in UnmanagedSpan<char> title, in UnmanagedSpan<char> body);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MessageBoxApi_ShowQuestion")]
    public static extern Eltador.Marshaling.Bool ShowQuestion(in UnmanagedSpan<char> title, in UnmanagedSpan<char> body);
}
