/*
 * A single-method contract that produces a TResult. Because TResult is covariant, an
 * IDemarshalable of a derived type can be used where one of a base type is expected.
 */
namespace Eltador.Archicad.ArchicadApi.Marshaling;

public interface IDemarshalable<out TResult>
{
    TResult Demarshal();
}
