/*
 * Extension methods that turn material parameter records, which store colours as three separate R,
 * G and B fields, into double-precision GlmSharp vectors. They also map material kinds between the
 * renderer-facing EltadorMaterialType enum and the CAD-side MaterialType enum, in both directions.
 * The methods are stateless and can be called in any order.
 */
using System;
using GlmSharp;
using Eltador.RendererApi;
using Eltador.Cad.Materials;
using MaterialType = Eltador.Cad.Materials.MaterialType;

namespace Eltador.Materials
{
    public static partial class MaterialExtensions
    {
        /// <summary>
        /// Channels land as x = R, y = G, z = B; values are passed through unchanged, with no
        /// clamping or rescaling.
        /// </summary>
        public static dvec3 GetWaterColor(this WaterParams material)
        {
            return new dvec3(material.WaterColorR, material.WaterColorG, material.WaterColorB);
        }

        /// <summary>
        /// Same channel-to-component packing as GetWaterColor, applied to the tint fields.
        /// </summary>
        public static dvec3 GetTintColor(this Eltador.RendererApi.MaterialParameter material)
        {
            return new dvec3(material.tintColorR, material.tintColorG, material.tintColorB);
        }

        public static dvec3 GetDiffuseColor(this Eltador.RendererApi.MaterialParameter material)
        {
            return new dvec3(material.diffuseColorR, material.diffuseColorG, material.diffuseColorB);
        }

        /// <summary>
        /// Emissive values are copied as-is, so whatever range the fields hold carries into the
        /// vector.
        /// </summary>
        public static dvec3 GetEmissiveColor(this Eltador.RendererApi.MaterialParameter material)
        {
            return new dvec3(material.emissiveColorR, material.emissiveColorG, material.emissiveColorB);
        }

        /// <summary>
        /// Each of the seven listed members maps to exactly one counterpart. Any other value, such
        /// as an integer cast into the enum, reaches the default branch and throws.
        /// </summary>
        public static MaterialType ToMaterialType(this EltadorMaterialType type)
        {
            switch (type)
            {
                case EltadorMaterialType.DEFAULT:
                    return MaterialType.Default;
                case EltadorMaterialType.GRASS:
                    return MaterialType.Grass;
                case EltadorMaterialType.WATER:
                    return MaterialType.Water;
                case EltadorMaterialType.FOLIAGE:
                    return MaterialType.Foliage;
                case EltadorMaterialType.CLEARCOAT:
                    return MaterialType.Clearcoat;
                case EltadorMaterialType.CARPET:
                    return MaterialType.Carpet;
                case EltadorMaterialType.SELF_ILLUMINATED:
                    return MaterialType.SelfIlluminated;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        /// <summary>
        /// This is the inverse of ToMaterialType, so a round trip through both methods returns the
        /// starting value for every listed member. A member added to either enum needs a case in
        /// both switches, or it throws here.
        /// </summary>
        public static EltadorMaterialType ToEltadorMaterialType(this MaterialType type)
        {
            switch (type)
            {
                case MaterialType.Default:
                    return EltadorMaterialType.DEFAULT;
                case MaterialType.Grass:
                    return EltadorMaterialType.GRASS;
                case MaterialType.Water:
                    return EltadorMaterialType.WATER;
                case MaterialType.Foliage:
                    return EltadorMaterialType.FOLIAGE;
                case MaterialType.Clearcoat:
                    return EltadorMaterialType.CLEARCOAT;
                case MaterialType.Carpet:
                    return EltadorMaterialType.CARPET;
                case MaterialType.SelfIlluminated:
                    return EltadorMaterialType.SELF_ILLUMINATED;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
