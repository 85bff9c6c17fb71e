namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// The uploads manager's window: panoramas and web standalones by project.
    /// </summary>
    public partial class UploadsWindow : InteropWindow
    {
        public UploadsWindow()
        {
            InitializeComponent();
        }
    }
}
