/*
 * Holds every setting of one material as a mutable property bag: a type tag, a double-sided flag,
 * texture byte arrays each paired with TextureParameters, colors as WPF Color values, and scalar
 * settings for bump, emissive, surface, mask, glass, water, wind and grass. Every property simply
 * reads or writes its backing field, with no validation, no change notification and no
 * constructor, so an object starts with default values and callers fill only what they need.
 * Nothing in the class links fields to each other, so Type and the other settings can disagree.
 */
using Eltador.Materials;
using System;
using System.Windows.Media;

namespace MaterialConversion
{
    public class MaterialDefinition
    {
        /// <summary>
        /// Defaults to the enum's zero value, since no constructor sets it; no other setting is
        /// cleared or checked when it changes.
        /// </summary>
        private EltadorMaterialType type;

        private bool isDoubleSided;

        /// <summary>
        /// Raw bytes of the diffuse image; null until assigned, and kept as the same array the
        /// caller passed, so later edits to that array show through.
        /// </summary>
        private byte[] diffuseTexture;

        /// <summary>
        /// Applies to DiffuseTexture, yet nothing stops it being set while DiffuseTexture is null.
        /// </summary>
        private TextureParameters diffuseTextureParameters;

        /// <summary>
        /// A default Color has all four channels zero, so an untouched DiffuseColor is fully
        /// transparent black.
        /// </summary>
        private Color diffuseColor;

        /// <summary>
        /// Plain doubles such as this one accept NaN, negatives or any magnitude, as no setter
        /// checks its value.
        /// </summary>
        private double imageFade;

        /// <summary>
        /// Null until set; the path is stored as given and is neither checked nor opened here.
        /// </summary>
        private string videoFilePath;

        /// <summary>
        /// Same ownership as DiffuseTexture: the array reference is kept, not copied.
        /// </summary>
        private byte[] bumpTexture;

        private TextureParameters bumpTextureParameters;

        private double bumpAmount;

        /// <summary>
        /// Kept separately from BumpAmount; both can be non-zero at once, and this class never
        /// picks between them.
        /// </summary>
        private double normalMapIntensity;

        /// <summary>
        /// Defaults to the enum's zero value; the class never compares it with which bump fields
        /// are filled.
        /// </summary>
        private BumpMapMode bumpMapType;

        /// <summary>
        /// Like the other colors, a default here is transparent black, and EmissiveStrength stays 0
        /// until set.
        /// </summary>
        private Color emissiveColor;

        private double emissiveStrength;

        /// <summary>
        /// The texture and the scalar Roughness are independent fields; setting one leaves the
        /// other as it was.
        /// </summary>
        private byte[] roughnessTexture;

        private TextureParameters roughnessTextureParameters;

        private double roughness;

        /// <summary>
        /// Metallic and Specular start at 0 and take any value.
        /// </summary>
        private double metallic;

        private double specular;

        /// <summary>
        /// Mask bytes follow the same reference-keeping rule as the other textures.
        /// </summary>
        private byte[] maskTexture;

        private TextureParameters maskTextureParameters;

        private Color tintColor;

        /// <summary>
        /// Opacity starts at 0, not 1, since no constructor initialises it; a caller that never
        /// sets it gets 0.
        /// </summary>
        private double opacity;

        /// <summary>
        /// Also starts at 0, so a refraction index is present only if set explicitly.
        /// </summary>
        private double indexOfRefraction;

        private bool isSolidGlass;

        private Color waterColor;

        /// <summary>
        /// Only a flag; the wind values below are stored whatever its state, and nothing here reads
        /// it to ignore them.
        /// </summary>
        private bool overrideWindSettings;

        /// <summary>
        /// Wind, wave and caustics values are float while the rest are double, so double sources
        /// must be cast to assign them.
        /// </summary>
        private float windIntensity;

        private float windDirectionAngle;

        private float waveHeight;

        private float waveScale;

        private float causticsIntensity;

        /// <summary>
        /// Grass height and its variation are independent doubles; nothing keeps the variation
        /// below the height.
        /// </summary>
        private double grassHeight;

        private double grassHeightVariation;

        /// <summary>
        /// Changing Type leaves every other setting untouched, so values left from an earlier type
        /// remain readable.
        /// </summary>
        public EltadorMaterialType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public bool IsDoubleSided
        {
            get
            {
                return this.isDoubleSided;
            }
            set
            {
                this.isDoubleSided = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that writes into it changes this material's
        /// texture.
        /// </summary>
        public byte[] DiffuseTexture
        {
            get
            {
                return this.diffuseTexture;
            }
            set
            {
                this.diffuseTexture = value;
            }
        }

        public TextureParameters DiffuseTextureParameters
        {
            get
            {
                return this.diffuseTextureParameters;
            }
            set
            {
                this.diffuseTextureParameters = value;
            }
        }

        /// <summary>
        /// Color is a struct, so the getter hands out a copy; changing a channel on that copy does
        /// not alter the stored color until it is assigned back.
        /// </summary>
        public Color DiffuseColor
        {
            get
            {
                return this.diffuseColor;
            }
            set
            {
                this.diffuseColor = value;
            }
        }

        public double ImageFade
        {
            get
            {
                return this.imageFade;
            }
            set
            {
                this.imageFade = value;
            }
        }

        public string VideoFilePath
        {
            get
            {
                return this.videoFilePath;
            }
            set
            {
                this.videoFilePath = value;
            }
        }

        public byte[] BumpTexture
        {
            get
            {
                return this.bumpTexture;
            }
            set
            {
                this.bumpTexture = value;
            }
        }

        public TextureParameters BumpTextureParameters
        {
            get
            {
                return this.bumpTextureParameters;
            }
            set
            {
                this.bumpTextureParameters = value;
            }
        }

        public double BumpAmount
        {
            get
            {
                return this.bumpAmount;
            }
            set
            {
                this.bumpAmount = value;
            }
        }

        public double NormalMapIntensity
        {
            get
            {
                return this.normalMapIntensity;
            }
            set
            {
                this.normalMapIntensity = value;
            }
        }

        public BumpMapMode BumpMapType
        {
            get
            {
                return this.bumpMapType;
            }
            set
            {
                this.bumpMapType = value;
            }
        }

        public Color EmissiveColor
        {
            get
            {
                return this.emissiveColor;
            }
            set
            {
                this.emissiveColor = value;
            }
        }

        public double EmissiveStrength
        {
            get
            {
                return this.emissiveStrength;
            }
            set
            {
                this.emissiveStrength = value;
            }
        }

        public byte[] RoughnessTexture
        {
            get
            {
                return this.roughnessTexture;
            }
            set
            {
                this.roughnessTexture = value;
            }
        }

        public TextureParameters RoughnessTextureParameters
        {
            get
            {
                return this.roughnessTextureParameters;
            }
            set
            {
                this.roughnessTextureParameters = value;
            }
        }

        public double Roughness
        {
            get
            {
                return this.roughness;
            }
            set
            {
                this.roughness = value;
            }
        }

        public double Metallic
        {
            get
            {
                return this.metallic;
            }
            set
            {
                this.metallic = value;
            }
        }

        public double Specular
        {
            get
            {
                return this.specular;
            }
            set
            {
                this.specular = value;
            }
        }

        public byte[] MaskTexture
        {
            get
            {
                return this.maskTexture;
            }
            set
            {
                this.maskTexture = value;
            }
        }

        public TextureParameters MaskTextureParameters
        {
            get
            {
                return this.maskTextureParameters;
            }
            set
            {
                this.maskTextureParameters = value;
            }
        }

        public Color TintColor
        {
            get
            {
                return this.tintColor;
            }
            set
            {
                this.tintColor = value;
            }
        }

        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                this.opacity = value;
            }
        }

        public double IndexOfRefraction
        {
            get
            {
                return this.indexOfRefraction;
            }
            set
            {
                this.indexOfRefraction = value;
            }
        }

        public bool IsSolidGlass
        {
            get
            {
                return this.isSolidGlass;
            }
            set
            {
                this.isSolidGlass = value;
            }
        }

        /// <summary>
        /// WaterColor is a separate Color from DiffuseColor and TintColor; setting one does not
        /// fill the others.
        /// </summary>
        public Color WaterColor
        {
            get
            {
                return this.waterColor;
            }
            set
            {
                this.waterColor = value;
            }
        }

        public bool OverrideWindSettings
        {
            get
            {
                return this.overrideWindSettings;
            }
            set
            {
                this.overrideWindSettings = value;
            }
        }

        public float WindIntensity
        {
            get
            {
                return this.windIntensity;
            }
            set
            {
                this.windIntensity = value;
            }
        }

        public float WindDirectionAngle
        {
            get
            {
                return this.windDirectionAngle;
            }
            set
            {
                this.windDirectionAngle = value;
            }
        }

        public float WaveHeight
        {
            get
            {
                return this.waveHeight;
            }
            set
            {
                this.waveHeight = value;
            }
        }

        public float WaveScale
        {
            get
            {
                return this.waveScale;
            }
            set
            {
                this.waveScale = value;
            }
        }

        public float CausticsIntensity
        {
            get
            {
                return this.causticsIntensity;
            }
            set
            {
                this.causticsIntensity = value;
            }
        }

        public double GrassHeight
        {
            get
            {
                return this.grassHeight;
            }
            set
            {
                this.grassHeight = value;
            }
        }

        public double GrassHeightVariation
        {
            get
            {
                return this.grassHeightVariation;
            }
            set
            {
                this.grassHeightVariation = value;
            }
        }
    }
}
