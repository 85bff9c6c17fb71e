/*
 * Pairs a display name with a material type for presentation; the generic entry uses the localized
 * default name with the DEFAULT type.
 */
using Eltador.Localization;
using Eltador.Materials;

namespace Eltador.Gui.Materials
{
    public class MaterialTypeViewModel
    {
        public string DisplayName { get; private set; }
        public EltadorMaterialType Type { get; private set; }

        public MaterialTypeViewModel(string displayName, EltadorMaterialType type)
        {
            DisplayName = displayName;
            Type = type;
        }
        
        /// <summary>
        /// Builds a new instance on each read.
        /// </summary>
        public static MaterialTypeViewModel GenericTypeViewModel => new MaterialTypeViewModel(MaterialEditor.MaterialType_Default_Name, EltadorMaterialType.DEFAULT);
    }
}
