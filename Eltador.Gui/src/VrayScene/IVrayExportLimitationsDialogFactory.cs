namespace Eltador.Gui.VrayScene
{
    public interface IVrayExportLimitationsDialogFactory
    {
        /// <summary>
        /// Tells the user what the scene export leaves out; false when the user cancels the export.
        /// </summary>
        bool ShowDialog();
    }
}
