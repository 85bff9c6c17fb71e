namespace Eltador.EltadorViews
{
    /// <summary>
    /// What is saved with a view of the document: the view it belongs to, and optionally its
    /// favourite flag, linked settings preset and sun position.
    /// </summary>
    public class EltadorViewData
    {
        public ViewReference ViewReference { get; set; }

        public FavoriteState FavoriteState { get; set; }

        public PresetSettingsSource VisualSettings { get; set; }

        public ViewSunPosition SunPosition { get; set; }
    }
}
