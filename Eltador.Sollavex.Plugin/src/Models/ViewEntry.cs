using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Models;

/// <summary>
/// Represents the id and name of a view. 
/// </summary>
/// <param name="Id">The id of the viewport.</param>
/// <param name="Name">The name of the viewport.</param>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public record ViewEntry(int Id, string Name);
