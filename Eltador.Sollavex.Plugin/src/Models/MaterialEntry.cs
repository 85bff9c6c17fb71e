/*
 * Holds a material's id, content hash, name, type and color source, fixed at construction.
 */
using Eltador.Cad.Materials;

namespace Eltador.Sollavex.Plugin.Models;

public class MaterialEntry(int id, nuint contentHash, string name, MaterialType type, ColorSource color)
{
    public int Id { get; } = id;

    /// <summary>
    /// Its width follows the process: 32 bits in a 32-bit process, 64 in a 64-bit one.
    /// </summary>
    public nuint ContentHash { get; } = contentHash;

    public string Name { get; } = name;

    public MaterialType Type { get; } = type;

    public ColorSource Color { get; } = color;
}
