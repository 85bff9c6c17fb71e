/*
 * Supplies water and grass settings as plain serializable structs, each with named static presets.
 * Every preset is a fully initialized instance built once in a static readonly field. Because both
 * types are structs, reading a preset yields a copy, so changing that copy leaves the shared
 * preset untouched.
 */
using System;
using GlmSharp;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct WaterParams
    {
        /// <summary>
        /// Fallback preset: white water color, wind along X at 0.1, and 0.5 for wave height, wave
        /// scale and caustics.
        /// </summary>
        static public readonly WaterParams INVALID = new WaterParams
        {
            WaterColorR     = 1.0f,
            WaterColorG     = 1.0f,
            WaterColorB     = 1.0f,

            OverrideWindDirection = false,
            WindDirectionX = 0.1f,
            WindDirectionY = 0.0f,

            WaveHeight         = 0.5f,
            WaveScale          = 0.5f,
            CausticsIntensity  = 0.5f,
        };

        /// <summary>
        /// Pool preset: compared with INVALID, it tints the color to (0.81, 1, 0.92), raises wave
        /// height to 0.8, lowers wave scale to 0.35 and sets wind X to 0.25.
        /// </summary>
        static public readonly WaterParams SWIMMING_POOL = new WaterParams
        {
            WaterColorR  = 0.81f,
            WaterColorG  = 1.0f,
            WaterColorB  = 0.92f,

            OverrideWindDirection = false,
            WindDirectionX = 0.25f,
            WindDirectionY = 0.0f,

            WaveHeight         = 0.8f,
            WaveScale          = 0.35f,
            CausticsIntensity  = 0.5f,
        };

        /// <summary>
        /// Ocean preset: lower waves (0.3) at a larger scale (0.6), dimmer caustics (0.4) and wind
        /// X at 0.65.
        /// </summary>
        static public readonly WaterParams OCEAN = new WaterParams
        {
            WaterColorR     = 0.86f,
            WaterColorG     = 1.0f,
            WaterColorB     = 0.96f,

            OverrideWindDirection = false,
            WindDirectionX  = 0.65f,
            WindDirectionY  = 0.0f,

            WaveHeight         = 0.3f,
            WaveScale          = 0.6f,
            CausticsIntensity  = 0.4f,
        };

        public float WaterColorR;

        public float WaterColorG;

        public float WaterColorB;

        /// <summary>
        /// No preset assigns this field, so every preset carries 0 here.
        /// </summary>
        public float WaterColorA_DUMMY;

        /// <summary>
        /// All three presets leave this false while still filling WindDirectionX and
        /// WindDirectionY.
        /// </summary>
        public bool  OverrideWindDirection;
        
        public float WindDirectionX;

        public float WindDirectionY;
        
        /// <summary>
        /// Across the presets, wave height, wave scale and caustics intensity stay between 0.3 and
        /// 0.8.
        /// </summary>
        public float WaveHeight;

        public float WaveScale;

        public float CausticsIntensity;
    }

    /// <summary>
    /// All four grass presets share CLUMP geometry, BITMAP texture, density 0.5 and wind and
    /// draw-distance multipliers of 1, and differ only in Height and HeightVariation.
    /// </summary>
    [Serializable]
    public struct GrassParams
    {
        // Currently it's unclear whether the renderer really needs valid params.
        // Normally there is no "INVALID"-state. However: These are floats!
        static public readonly GrassParams INVALID           = new GrassParams { Height           = 0.3f
                                                                                 , HeightVariation  = 0.3f 
                                                                                 , geometryType     = GEOMETRY_TYPE.CLUMP
                                                                                 , textureType      = TEXTURE_TYPE.BITMAP
                                                                                 , Density          = 0.5f
                                                                                 , WindMultiplier   = 1.0f
                                                                                 , DrawDistanceMultiplier = 1.0f
                                                                                 };
        /// <summary>
        /// Same as INVALID except that Height and HeightVariation drop from 0.3 to 0.
        /// </summary>
        static public readonly GrassParams VERY_SHORT        = new GrassParams { Height           = 0.0f
                                                                                 , HeightVariation  = 0.0f 
                                                                                 , geometryType     = GEOMETRY_TYPE.CLUMP
                                                                                 , textureType      = TEXTURE_TYPE.BITMAP
                                                                                 , Density          = 0.5f
                                                                                 , WindMultiplier   = 1.0f
                                                                                 , DrawDistanceMultiplier = 1.0f
                                                                                 };
        /// <summary>
        /// Full height 1.0 with little variation, 0.1.
        /// </summary>
        static public readonly GrassParams CONSISTENT_BUT_LOW= new GrassParams { Height           = 1.0f
                                                                                 , HeightVariation  = 0.1f 
                                                                                 , geometryType     = GEOMETRY_TYPE.CLUMP
                                                                                 , textureType      = TEXTURE_TYPE.BITMAP
                                                                                 , Density          = 0.5f
                                                                                 , WindMultiplier   = 1.0f
                                                                                 , DrawDistanceMultiplier = 1.0f
                                                                                 };
        /// <summary>
        /// Half height 0.5 with the largest variation among the presets, 1.0.
        /// </summary>
        static public readonly GrassParams RANDOM_HIGH       = new GrassParams { Height           = 0.5f
                                                                                 , HeightVariation  = 1.0f 
                                                                                 , geometryType     = GEOMETRY_TYPE.CLUMP
                                                                                 , textureType      = TEXTURE_TYPE.BITMAP
                                                                                 , Density          = 0.5f
                                                                                 , WindMultiplier   = 1.0f
                                                                                 , DrawDistanceMultiplier = 1.0f
                                                                                 };

        public GEOMETRY_TYPE   geometryType;

        public TEXTURE_TYPE    textureType;

        public float Density;

        public float Height;

        public float HeightVariation;

        public float WindMultiplier;

        public float DrawDistanceMultiplier;
    };
}
