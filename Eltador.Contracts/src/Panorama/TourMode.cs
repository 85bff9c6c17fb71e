/*
 * Lists three marker modes with explicit values. NoMarker is zero and therefore the default.
 */
namespace Eltador.Panorama {
    public enum TourMode {
        NoMarker = 0,
        TwoMarker = 1,
        AllMarkers = 2
    }
}
