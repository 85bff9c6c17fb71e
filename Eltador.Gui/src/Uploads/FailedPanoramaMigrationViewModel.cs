/*
 * Holds the name and creation time of a failed panorama migration, plus a localized type label
 * chosen once at construction from the stereo flag.
 */
using Eltador.Localization;
using System;

namespace Eltador.Gui.Uploads
{
    public class FailedPanoramaMigrationViewModel
    {
        public string ProjectName { get; init; }
        public DateTime TimeOfCreation { get; init; }

        public string Type { get; private set; }

        public FailedPanoramaMigrationViewModel(bool isStereo)
        {
            Type = isStereo ? Localization.Panorama.Type_Stereo_Name : Localization.Panorama.Type_Mono_Name;
        }
    }
}
