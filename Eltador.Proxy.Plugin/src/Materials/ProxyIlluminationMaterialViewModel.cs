/*
 * Copies the emissive color and strength between a self-illuminated material and the inherited
 * view-model properties. Other material types get default values on load and are left unchanged on
 * update.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Gui.Materials;
using Eltador.Localization;
using Eltador.Materials;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyIlluminationMaterialViewModel : IlluminationMaterialViewModel, IProxyMaterialViewModel
    {
        public void LoadMaterial( Eltador.Cad.Materials.Material material )
        {
            if( material is SelfIlluminatedMaterial selfIlluminatedMaterial )
            {
                EmissiveColor.SerializedValue = selfIlluminatedMaterial.Illumination.Color.ToColor();
                EmissiveStrength.SerializedValue = selfIlluminatedMaterial.Illumination.Strength;
            }
            else
            {
                EmissiveColor.SerializedValue = MaterialDefaults.EmissiveColor;
                // Non-emissive materials still get a default strength of 5000, so switching to a
                // self-illuminated material starts from that value.
                EmissiveStrength.SerializedValue = 5000d;
            }
        }

        public void UpdateMaterial( Eltador.Cad.Materials.Material material )
        {
            if( material is SelfIlluminatedMaterial selfIlluminatedMaterial )
            {
                // Replaces the whole Illumination object, storing the active color as an explicit
                // color converted to a vector.
                selfIlluminatedMaterial.Illumination = new IlluminationSettings
                {
                    Color = new ExplicitColor { Color = EmissiveColor.ActiveValue.ToDvec3() },
                    Strength = EmissiveStrength.ActiveValue,
                };
            }
        }
    }
}
