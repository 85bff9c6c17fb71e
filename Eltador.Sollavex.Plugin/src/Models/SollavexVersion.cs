/*
 * Holds the version parts; ServicePack aliases Minor and Cad is Year minus 1995, so Year 2024
 * gives 29.
 */
using System.Diagnostics.CodeAnalysis;

namespace Eltador.Sollavex.Plugin.Models;

public record SollavexVersion(int Sdk = 0, int Year = 0, int Major = 0, int Minor = 0, int BuildNumber = 0)
{
    public int ServicePack => Minor;

    public int Cad => Year - 1995;
}
