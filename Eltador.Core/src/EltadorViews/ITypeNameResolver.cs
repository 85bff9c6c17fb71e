/*
 * Declares a Try-style lookup from an object type, a type name and an integer version to a Type.
 */
using System;

namespace Eltador.EltadorViews
{
    public interface ITypeNameResolver
    {
        bool TryResolve(Type objectType, string typeName, int version, out Type type);
    }
}
