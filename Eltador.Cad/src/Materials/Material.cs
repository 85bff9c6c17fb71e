#nullable disable
using System;

namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A base class to build all types of materials from.
    /// </summary>
    public abstract class Material
    {
        /// <summary>
        /// The name of the material. This needs to be unique within each project.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The persistent id of the material. This is used to match materials across syncing.
        /// </summary>
        /// <remarks>
        /// For Eltador internal usage only. Just provide an empty list here.
        /// </remarks>
        public string[] PersistentId { get; set; } = Array.Empty<string>();
    }
}
