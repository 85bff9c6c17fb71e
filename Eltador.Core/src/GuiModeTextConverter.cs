/*
 * Maps each GuiMode to its display title, mostly from localization resources. Restricted returns
 * an unlocalized literal, and any unlisted value throws ArgumentOutOfRangeException.
 */
using System;

namespace Eltador
{
    public static class GuiModeTextConverter
    {
        public static string ConvertToLocalizedText(GuiMode mode)
        {
            switch (mode)
            {
                case GuiMode.Bim: return Localization.Bim.ModusTitle;
                case GuiMode.Collaboration: return Localization.Collaboration.ModusTitle;
                case GuiMode.AssetLibrary: return Localization.Commands.AssetLibrary_Title;
                case GuiMode.Default: return Localization.Miscellaneous.DefaultMode_Title;
                case GuiMode.Restricted: return "Restricted";
                case GuiMode.VideoEditor: return Localization.Commands.VideoEditor_Title;
                case GuiMode.ViewManagement: return Localization.ViewManagement.ModusTitle;
                case GuiMode.SiteContext: return Localization.SiteContext.ModusTitle;
                // Reached by any value not listed above, including undefined numeric casts of the
                // enum.
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
    }
}
