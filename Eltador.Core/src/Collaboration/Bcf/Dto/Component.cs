using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A component listed in a viewpoint's visibility exceptions.
    /// </summary>
    [Serializable]
    public class Component
    {
    }
}
