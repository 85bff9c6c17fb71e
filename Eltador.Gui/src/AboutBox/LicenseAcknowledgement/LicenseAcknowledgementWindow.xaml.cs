namespace Eltador.Gui.AboutBox.LicenseAcknowledgement
{
    /// <summary>
    /// Lists the components (its DataContext) and shows the licence text of the selected one.
    /// </summary>
    public partial class LicenseAcknowledgementWindow : InteropWindow
    {
        public LicenseAcknowledgementWindow()
        {
            InitializeComponent();
        }
    }
}
