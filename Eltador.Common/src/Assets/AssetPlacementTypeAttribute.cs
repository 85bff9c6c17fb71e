using System;

namespace Eltador.Assets
{
    /// <summary>
    ///     An attribute that can be used to label a <see cref="Cad.Assets.AssetPlacement" /> subclass with the name of the
    ///     placement type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class AssetPlacementTypeAttribute : Attribute
    {
        /// <summary>
        /// The placement type label; the constructor does not check it for null or empty text.
        /// </summary>
        public string Name { get; }

        public AssetPlacementTypeAttribute(string name)
        {
            Name = name;
        }
    }
}
