/*
 * Groups water settings. The colour and wind arrays start as four and two zeros, so they are never
 * null until a caller replaces them.
 */
namespace Eltador.AssetEditing.Gltf
{
   public class GltfWaterParams
   {
      public GltfWaterParams()
      {
         this.WaterColor = new float[4];
         this.WindDirection = new float[2];
      }
      public float[] WaterColor { get; set; }
      public float CausticsIntensity { get; set; }
      public bool OverrideWindSettings { get; set; }
      public float[] WindDirection { get; set; }
      public float WaveHeight { get; set; }
      public float WaveScale { get; set; }
   }
}
