/*
 * Tags data records with four-character codes. Each code packs four characters into a uint, with
 * the first character in the highest byte; Undefined is zero.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum EltadorDataTagTypes : uint
    {
        Undefined = 0,
        EltadorCollaborationTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'C',
        EltadorPresetTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'P',
        EltadorViewTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'V',
        EltadorViewFavoritesTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'F',
        EltadorSiteContextConfigurationTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'S',
        EltadorSiteContextDataTag = 'E' << 24 | 'n' << 16 | 's' << 8 | 'D'
    }
}
