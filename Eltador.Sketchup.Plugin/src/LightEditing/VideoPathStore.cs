/*
 * Stores named video paths as serialized strings in one attribute dictionary of the host's current
 * model, keyed by path name. Reads never create that dictionary, so a model without one yields no
 * names and a null path; SaveVideoPath creates it when needed. LoadedVideoPath holds the last path
 * read and is cleared when a path of that name is removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Eltador.VideoRecording;

namespace LightEditing
{
    public class VideoPathStore : IVideoPathRepository
    {
        private const string VideoPathsDictionaryName = "Eltador.VideoPaths";

        private readonly ToolHost toolHost;

        public VideoPathStore(ToolHost host)
        {
            toolHost = host;
        }

        public VideoPath LoadedVideoPath { get; private set; }

        public IEnumerable<string> GetVideoNames()
        {
            return GetAttributes()?.GetKeys() ?? Enumerable.Empty<string>();
        }

        public VideoPath GetVideoPath(string name)
        {
            // Cleared first, so a name that is not found leaves null here instead of the
            // previously loaded path.
            LoadedVideoPath = null;

            var attributes = GetAttributes();
            if (attributes != null)
            {
                if (attributes.GetKeys().Contains(name))
                {
                    string serializedPath = attributes[name];
                    LoadedVideoPath = VideoPath.Deserialize(serializedPath);
                }
            }

            return LoadedVideoPath;
        }

        public void RemoveVideoPath(string name)
        {
            var attributes = GetAttributes();

            if (attributes != null)
            {
                if (attributes.GetKeys().Contains(name))
                {
                    attributes.DeleteKey(name);

                    // If nothing is loaded, the null-conditional gives null, which does not equal
                    // the removed name.
                    if (LoadedVideoPath?.Name == name)
                    {
                        LoadedVideoPath = null;
                    }
                }
            }
        }

        public void SaveVideoPath(VideoPath videoPath)
        {
            // Overwrites any existing entry with the same name; LoadedVideoPath is not updated by
            // a save.
            GetAttributes(true)[videoPath.Name] = videoPath.Serialize();
        }

        private AttributeDictionary GetAttributes(bool create = false)
        {
            // Callers treat a null result as meaning no paths are stored.
            return toolHost.Model.AttributeDictionary(StringTable.GetString2(9602), create);
        }
    }
}
