/*
 * Views a native array of uint values, given by pointer and count, and copies it into
 * LibraryMaterialIndex or ViewMaterialIndex objects. Each Demarshal is an explicit interface
 * implementation, so callers choose the element type by casting to the matching IDemarshalable
 * interface.
 */
using System.Linq;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

public readonly unsafe struct MaterialIndexArray : IDemarshalable<LibraryMaterialIndex[]>, IDemarshalable<ViewMaterialIndex[]>
{
    private readonly uint* _values;
    private readonly int _count;
    
    public int Count => _count;

    public MaterialIndexArray(uint* values, int count)
    {
        _values = values;
        _count = count;
    }

    LibraryMaterialIndex[] IDemarshalable<LibraryMaterialIndex[]>.Demarshal() => Demarshal<LibraryMaterialIndex>();

    ViewMaterialIndex[] IDemarshalable<ViewMaterialIndex[]>.Demarshal() => Demarshal<ViewMaterialIndex>();

    private TMaterialIndex[] Demarshal<TMaterialIndex>() where TMaterialIndex : MaterialIndex, new() =>
        PointerHelper.ToArray(_values, _count).Select(index => new TMaterialIndex { Index = (int) index }).ToArray();
}
