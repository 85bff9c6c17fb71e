// Stands in for the light descriptions of the EltadorVRayConv scene conversion library that VrsceneExporter
// fills, one per light kind; Importer.ImportLight* writes them as V-Ray light plugins.
using System;

namespace EltadorVRayConv
{
    public abstract class LightBase
    {
        public float Intensity { get; set; }
        public ApiColor Color { get; set; } = ApiColor.White;
        public ApiTransform Transform { get; set; } = ApiTransform.Identity;
    }

    public class LightPoint : LightBase
    {
        public float Radius { get; set; }
    }

    public class LightSpot : LightBase
    {
        /// <summary>Full cone angle in radians.</summary>
        public float ConeAngle { get; set; }
    }

    public class LightLinear : LightBase
    {
        public float Length { get; set; }
    }

    public class LightRectangle : LightBase
    {
        public bool IsDisc { get; set; }
        /// <summary>Length, or the radius of a disc.</summary>
        public float USize { get; set; }
        public float VSize { get; set; }
    }

    public class LightIES : LightBase
    {
        public string IESFile { get; set; }
    }

    public class LightComplex : LightBase
    {
        /// <summary>The host's light distribution (spherical, hemispherical, spot), taken as is.</summary>
        public Enum Distribution { get; set; }
        /// <summary>The host's light shape (point, line, rect, circle), taken as is.</summary>
        public Enum Shape { get; set; }
        public float BeamAngle { get; set; }
        public float ShapeParam1 { get; set; }
        public float ShapeParam2 { get; set; }
        public string IESFile { get; set; }
    }
}
