/*
 * Binds native name validation: the name goes across as a char span by reference, and the
 * NameValidationResult comes back by value.
 */
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeNameValidationApi
{
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "NameValidationApi_Validate")]
    public static extern NameValidationResult Validate(in UnmanagedSpan<char> name);
}
