using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A point of the BCF schema, in model coordinates.
    /// </summary>
    [Serializable]
    public class Point
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
