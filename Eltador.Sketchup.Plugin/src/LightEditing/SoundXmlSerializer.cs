/*
 * Converts sound settings to and from XML text and stores that text on an entity's attribute
 * dictionary. Serialize and Deserialize share one static XmlSerializer and convert between the
 * text and bytes as UTF-8. LoadFromEntity and SaveToEntity use a fixed dictionary name and key,
 * and only saving creates the dictionary.
 */
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    public class SoundXmlSerializer
    {
        public SoundXmlSerializer()
        {
        }

        public const string SoundNamespace = "Eltador.Sound";
        public const string SoundElementName = "SoundData";

        /// <summary>
        /// Built once and shared across instances, since creating an XmlSerializer for a type is
        /// costly.
        /// </summary>
        private static readonly XmlSerializer SoundSerializer = new XmlSerializer(typeof(Eltador.Sketchup.Plugin.Export.SketchupSound));

        public string Serialize(Eltador.Sketchup.Plugin.Export.SketchupSound sound)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SoundSerializer.Serialize(stream, sound);
                byte[] bytes = stream.ToArray();
                // Decoded as UTF-8 so that Deserialize can turn the same text back into bytes with
                // UTF8.GetBytes.
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public Eltador.Sketchup.Plugin.Export.SketchupSound Deserialize(string data)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return (Eltador.Sketchup.Plugin.Export.SketchupSound)SoundSerializer.Deserialize(stream);
            }
        }

        public Eltador.Sketchup.Plugin.Export.SketchupSound LoadFromEntity(EntityKey definition)
        {
            // Passing false avoids creating the dictionary on a read, and ?. yields null when the
            // dictionary does not exist; a null value is returned as no stored sound.
            string data = ((SketchupEntity)definition).AttributeDictionary(StringTable.GetString2(10171), false)?[StringTable.GetString2(2411)];
            if (data == null)
            {
                return null;
            }
            return Deserialize(data);
        }

        public void SaveToEntity(EntityKey definition, Eltador.Sketchup.Plugin.Export.SketchupSound sound)
        {
            // The stored text is the full XML produced by Serialize; passing true creates the
            // dictionary if it is absent.
            string data = Serialize(sound);
            ((SketchupEntity)definition).AttributeDictionary(StringTable.GetString2(10171), true)[StringTable.GetString2(2411)] = data;
        }
    }
}
