/*
 * Copies water properties between a WaterMaterial and the water editor's settings. LoadMaterial
 * first fills every setting from MaterialDefaults and the renderer's WaterParams.INVALID values,
 * and then overwrites them only when the material is a WaterMaterial. UpdateMaterial writes the
 * active values back only to a WaterMaterial. A transparent water colour stands for per-object
 * colour in both directions, and a null wind override maps to the override switch being off.
 */
using System.Windows.Media;
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using Eltador.Gui.Materials;
using Eltador.Materials;
using Eltador.RendererApi;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyWaterMaterialViewModel : WaterMaterialViewModel, IProxyMaterialViewModel
    {
        public void LoadMaterial(Material material)
        {
            WaterColor.SerializedValue = MaterialDefaults.WaterColor;

            var waterParams = RendererApi.WaterParams.INVALID;
            WaveHeight.SerializedValue = waterParams.WaveHeight;
            WaveScale.SerializedValue = waterParams.WaveScale;
            CausticsIntensity.SerializedValue = waterParams.CausticsIntensity;
            OverrideWindSettings.SerializedValue = waterParams.OverrideWindDirection;
            // The renderer keeps wind as an X/Y direction vector, while the editor holds an
            // intensity and an angle, so the default vector is converted here.
            var (intensity, angle) = WaterParamsHelper.ConvertWindDirectionToIntensityAndNormalizedAngle
                (waterParams.WindDirectionX, waterParams.WindDirectionY);
            WindIntensity.SerializedValue = (float)intensity;
            WindDirectionAngle.SerializedValue = (float)angle;

            if (!(material is WaterMaterial waterMaterial))
                return;

            CausticsIntensity.SerializedValue = (float)waterMaterial.CausticsIntensity;
            WaveHeight.SerializedValue = (float)waterMaterial.WaveHeight;
            WaveScale.SerializedValue = (float)waterMaterial.WaveScale;
            // Colour sources other than ExplicitColor load as Transparent, which UpdateMaterial
            // turns back into a PerObjectColor.
            WaterColor.SerializedValue = waterMaterial.WaterColor is ExplicitColor colorSource
                                             ? colorSource.Color.ToColor()
                                             : Colors.Transparent;

            // Without overrides, the override flag and wind values keep the defaults derived from
            // WaterParams.INVALID above.
            if (waterMaterial.WindSettingsOverrides == null)
                return;

            OverrideWindSettings.SerializedValue = true;
            WindIntensity.SerializedValue = (float)waterMaterial.WindSettingsOverrides.Intensity;
            WindDirectionAngle.SerializedValue = (float)waterMaterial.WindSettingsOverrides.DirectionAngle;
        }

        /// <summary>
        /// Materials that are not water materials are left untouched.
        /// </summary>
        public void UpdateMaterial(Material material)
        {
            if (material is WaterMaterial waterMaterial)
            {
                waterMaterial.CausticsIntensity = CausticsIntensity.ActiveValue;
                waterMaterial.WaveHeight = WaveHeight.ActiveValue;
                waterMaterial.WaveScale = WaveScale.ActiveValue;
                waterMaterial.WaterColor = WaterColor.ActiveValue == Colors.Transparent
                                               ? new PerObjectColor()
                                               : new ExplicitColor { Color = WaterColor.ActiveValue.ToDvec3() };
                // Turning the override off clears the overrides to null and discards the wind
                // intensity and angle the editor still holds.
                waterMaterial.WindSettingsOverrides = !OverrideWindSettings.ActiveValue
                                                          ? null
                                                          : new WindSettings
                                                          {
                                                              Intensity = WindIntensity.ActiveValue,
                                                              DirectionAngle = WindDirectionAngle.ActiveValue
                                                          };
            }
        }

        ICurrentSingleSetting<bool> IProxyMaterialViewModel.IsEnabled => IsEnabled;
    }
}
