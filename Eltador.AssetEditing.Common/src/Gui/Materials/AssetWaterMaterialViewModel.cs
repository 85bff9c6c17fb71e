/*
 * Copies water settings between an ExchangeableMaterial's WaterParameters and the water view
 * model. The stored wind direction vector is turned into an intensity and an angle for editing,
 * and converted back when the material is updated.
 */
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Materials;
using System.Windows.Media;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
  public class AssetWaterMaterialViewModel : WaterMaterialViewModel, IAssetMaterialViewModel
  {
    public AssetWaterMaterialViewModel()
    {
    }

    public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
    {
      var waterParameters = exchangeableMaterial.WaterParameters;
      // Without WaterParameters nothing is loaded, and every property keeps its current value.
      if (waterParameters == null)
        return;

      // The color is read only when it has exactly three components; otherwise the previous color
      // stays.
      if (waterParameters.WaterColor?.Length == 3)
        WaterColor.SerializedValue = Color.FromScRgb(1.0f, waterParameters.WaterColor[0],
          waterParameters.WaterColor[1], waterParameters.WaterColor[2]);

      CausticsIntensity.SerializedValue = waterParameters.CausticsIntensity;
      OverrideWindSettings.SerializedValue = waterParameters.OverrideWindSettings;

      // This reads the first two WindDirection components as the wind vector and splits it into an
      // intensity and a normalized angle.
      var (windIntensity, windAngle) =
        WaterParamsHelper.ConvertWindDirectionToIntensityAndNormalizedAngle(waterParameters.WindDirection[0],
          waterParameters.WindDirection[1]);
      WindIntensity.SerializedValue = (float)windIntensity;
      WindDirectionAngle.SerializedValue = (float)windAngle;

      WaveHeight.SerializedValue = waterParameters.WaveHeight;
      WaveScale.SerializedValue = waterParameters.WaveScale;
    }

    public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
    {
      var windDirection = WaterParamsHelper.ConvertWindIntensityAndAngleToDirection(WindIntensity.ActiveValue,
        WindDirectionAngle.ActiveValue);

      // A new parameters object replaces the old one on every update. The color keeps only its
      // scRGB channels, so alpha is dropped.
      exchangeableMaterial.WaterParameters = new ExchangeableWaterParameters
      {
        WaterColor = new[]
        {
          WaterColor.ActiveValue.ScR,
          WaterColor.ActiveValue.ScG,
          WaterColor.ActiveValue.ScB,
        },
        CausticsIntensity = CausticsIntensity.ActiveValue,
        OverrideWindSettings = OverrideWindSettings.ActiveValue,
        WindDirection = new[]
        {
          (float) windDirection.x,
          (float) windDirection.y
        },
        WaveHeight = WaveHeight.ActiveValue,
        WaveScale = WaveScale.ActiveValue
      };
    }
  }
}
