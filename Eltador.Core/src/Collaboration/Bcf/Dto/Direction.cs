using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A direction of the BCF schema, in model coordinates.
    /// </summary>
    [Serializable]
    public class Direction
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
