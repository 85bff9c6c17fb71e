/*
 * A data contract record of the OpenGL vendor, renderer and version strings. They are set in the
 * constructor, and the private setters let the serializer fill them.
 */
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// The default OpenGL device, as reported at startup.
    /// </summary>
    [DataContract]
    public class OpenGlProfile
    {
        public OpenGlProfile(string vendor, string renderer, string version)
        {
            Vendor = vendor;
            Renderer = renderer;
            Version = version;
        }

        [DataMember]
        public string Vendor { get; private set; }

        [DataMember]
        public string Renderer { get; private set; }

        [DataMember]
        public string Version { get; private set; }
    }
}
