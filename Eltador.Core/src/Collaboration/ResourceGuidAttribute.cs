using System;

namespace Eltador.Collaboration
{
    /// <summary>
    /// This attribute marks a Guid-typed property of a collaboration object,
    /// that corresponds to resource of type <see cref="CollaborationResourceData"/> to be embedded inside data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ResourceGuidAttribute : Attribute
    {
    }
}
