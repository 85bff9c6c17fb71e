using System.Diagnostics;

namespace Eltador.Cad
{
    /// <summary>
    /// Defines the name of a 'VRayScene' to export to.
    /// </summary>
    [DebuggerDisplay("{Hierarchy}", Name = "{Name}")]
    public readonly record struct VRaySceneName
    {
        /// <summary>
        /// Fields are only assigned in the constructor, and default(VRaySceneName) leaves them
        /// null, so a default instance is the one case where the properties can return null.
        /// </summary>
        private readonly string _name;
        private readonly string _hierarchy;
        private readonly string _layer;

        /// <summary>
        /// Initializes a new instance of the <see cref="VRaySceneName"/> struct.
        /// </summary>
        public VRaySceneName(
            string? name = null,
            string? hierarchy = null,
            string? layer = null)
        {
            // Null arguments become empty strings, so an omitted part and an explicit empty string
            // give equal values.
            _name = name ?? string.Empty;
            _hierarchy = hierarchy ?? string.Empty;
            _layer = layer ?? string.Empty;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the hierarchy.
        /// </summary>
        public string Hierarchy => _hierarchy;

        /// <summary>
        /// Gets the layer name.
        /// </summary>
        public string Layer => _layer;
    }
}
