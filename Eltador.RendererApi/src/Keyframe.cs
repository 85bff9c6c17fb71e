/*
 * Defines a fixed-layout camera keyframe for the native renderer. It holds a position, a look-at
 * point and four scalars, and pairs each scalar with an Effective counterpart. Those counterparts
 * have internal setters, so only code in this assembly can fill them. INVALID marks an unset
 * keyframe.
 */
using System;
using GlmSharp;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    // Whenever you make changes in this struct you must
    // make changes in the C++ version.
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct Keyframe
    {
        /// <summary>
        /// Sentinel value: every scalar and its Effective twin is -1, Position is the origin and
        /// LookAt is the unit Z vector. The initializer can assign the Effective properties only
        /// because it runs inside this assembly.
        /// </summary>
        static readonly public Keyframe INVALID = new Keyframe{ Position            = vec3.Zero     
                                                              , LookAt              = vec3.UnitZ    
                                                              , Timestamp           = -1.0f
                                                              , EffectiveTimestamp  = -1.0f
                                                              , TimeOfDay           = -1.0f
                                                              , EffectiveTimeOfDay  = -1.0f
                                                              , FieldOfView         = -1.0f 
                                                              , EffectiveFieldOfView= -1.0f
                                                              , FocalDistance       = -1.0f         
                                                              , EffectiveFocalDistance = -1.0f };                                                        
        public vec3   Position;
        public vec3   LookAt;
        public float  Timestamp;
        public float  EffectiveTimestamp { get; internal set; }
        public float  TimeOfDay;
        public float  EffectiveTimeOfDay { get; internal set; }
        public float  FieldOfView; 
        public float  EffectiveFieldOfView { get; internal set; }
        public float  FocalDistance;  
        public float  EffectiveFocalDistance { get; internal set; }
    }
}
