/*
 * Exception type that carries a message, with or without an inner exception.
 */
using System;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class NonWritableMaterialException : Exception
{
    public NonWritableMaterialException(string message) : base(message)
    {
    }

    public NonWritableMaterialException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
