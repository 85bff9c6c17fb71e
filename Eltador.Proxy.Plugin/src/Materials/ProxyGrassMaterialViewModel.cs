/*
 * Copies straw height and height variation between a grass or carpet material and this grass view
 * model's editable fields. LoadMaterial reads them through HasStrawSettings and UpdateMaterial
 * writes a fresh StrawSettings back, so the two methods touch the same two fields in opposite
 * directions. The aliases bind CarpetMaterial and GrassMaterial to the Eltador.Cad.Materials
 * types.
 */
using Eltador.Cad.Materials;
using Eltador.Gui.Materials;
using Eltador.Localization;
using Eltador.RendererApi;
using CarpetMaterial = Eltador.Cad.Materials.CarpetMaterial;
using GrassMaterial = Eltador.Cad.Materials.GrassMaterial;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyGrassMaterialViewModel : GrassMaterialViewModel, IProxyMaterialViewModel
    {
        public void LoadMaterial( Eltador.Cad.Materials.Material material )
        {
            // Only grass and carpet materials carry straw settings; all others get the shared
            // grass defaults.
            if( HasStrawSettings( material, out var strawSettings ) )
            {
                // A grass or carpet material whose Straw is null throws NullReferenceException
                // here.
                Height.SerializedValue = strawSettings.Height;
                HeightVariation.SerializedValue = strawSettings.HeightVariation;
            }
            else
            {
                // Non-straw materials overwrite any earlier field values instead of keeping them.
                Height.SerializedValue = GrassParams.INVALID.Height;
                HeightVariation.SerializedValue = GrassParams.INVALID.HeightVariation;
            }
        }

        public void UpdateMaterial( Eltador.Cad.Materials.Material material )
        {
            // Built for every material, but only grass and carpet materials receive it.
            var strawSettings = new StrawSettings
            {
                Height = Height.ActiveValue,
                HeightVariation = HeightVariation.ActiveValue
            };

            // Materials other than grass or carpet are left unchanged and raise no error.
            switch( material )
            {
                case GrassMaterial grassMaterial:
                    grassMaterial.Straw = strawSettings;
                    break;

                case CarpetMaterial carpetMaterial:
                    carpetMaterial.Straw = strawSettings;
                    break;
            }
        }

        /// <summary>
        /// True means the material type carries straw settings, not that its Straw is non-null.
        /// Grass is matched before carpet, so the order matters only if one type derives from the
        /// other.
        /// </summary>
        private static bool HasStrawSettings( Eltador.Cad.Materials.Material material, out StrawSettings strawSettings )
        {
            switch( material )
            {
                case GrassMaterial grassMaterial:
                    strawSettings = grassMaterial.Straw;
                    return true;

                case CarpetMaterial carpetMaterial:
                    strawSettings = carpetMaterial.Straw;
                    return true;
            }

            strawSettings = null;
            return false;
        }
    }
}
