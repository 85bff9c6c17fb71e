/*
 * Outcomes of validating stored view data, split by which part failed.
 */
namespace Eltador.ViewManagement
{
    public enum EltadorViewDataValidationStates
    {
        Valid,
        Invalid,
        InvalidFavoriteState,
        InvalidVisualSettings
    }
}
