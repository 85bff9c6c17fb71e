/*
 * XML data shape of a material, written under the root element SketchupMaterial. Scalar settings,
 * optional textures and optional water or grass parameters serialize directly, while the three
 * colors travel as strings. The attribute serializer adds a version, migrates older data and fills
 * in defaults around this shape.
 */
using System;
using System.Xml.Serialization;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    [XmlRoot(ElementName = "SketchupMaterial")]
    public class SerializedMaterial
    {
        public SerializedMaterialType Type { get; set; }
        public bool DoubleSided { get; set; }
        public double Opacity { get; set; }

        /// <summary>
        /// Each color is ignored by XmlSerializer and written through the string property that
        /// follows, which converts with ColorSerializer; that string element keeps the color's
        /// name, such as DiffuseColor.
        /// </summary>
        [XmlIgnore]
        public SerializedColor DiffuseColor { get; set; }

        [XmlElement("DiffuseColor")]
        public string DiffuseColorString 
        {
            get { return ColorSerializer.FromColor(this.DiffuseColor); }
            set { this.DiffuseColor = ColorSerializer.ToColor(value); }
        }

        public double ImageFade { get; set; }

        [XmlIgnore]
        public SerializedColor EmissiveColor { get; set; }

        [XmlElement("EmissiveColor")]
        public string EmissiveColorString 
        {
            get { return ColorSerializer.FromColor(this.EmissiveColor); }
            set { this.EmissiveColor = ColorSerializer.ToColor(value); }
        }
        public double EmissiveStrength { get; set; }

        [XmlIgnore]
        public SerializedColor TintColor { get; set; }

        [XmlElement("TintColor")]
        public string TintColorString
        {
            get { return ColorSerializer.FromColor(this.TintColor); }
            set { this.TintColor = ColorSerializer.ToColor(value); }
        }

        public double Roughness { get; set; }
        public double BumpAmount { get; set; }
        public double NormalMapIntensity { get; set; }
        public double Metallic { get; set; }
        public double Specular { get; set; }
        public double IndexOfRefraction { get; set; }
        public bool IsSolidGlass { get; set; }
        public SerializedBumpMapKind BumpMapType { get; set; }

        public double TextureWidth { get; set; }
        public double TextureHeight { get; set; }

        /// <summary>
        /// Textures are optional, and XmlSerializer leaves out the element of any that is null.
        /// </summary>
        public SerializedTexture? DiffuseTexture { get; set; }
        public SerializedTexture? BumpTexture { get; set; }
        public SerializedTexture? RoughnessTexture { get; set; }
        public SerializedTexture? MaskTexture { get; set; }

        /// <summary>
        /// When they are missing after reading, WaterParameters is filled in for water materials
        /// and GrassParameters for grass and carpet materials.
        /// </summary>
        public SerializedWaterMaterial? WaterParameters { get; set; }
        public SerializedGrassMaterial? GrassParameters { get; set; }
    }
}
