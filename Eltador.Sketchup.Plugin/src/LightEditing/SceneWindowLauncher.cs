namespace LightEditing
{
    using System;
    using System.Windows.Interop;

    /// <summary>
    /// Shows the scene window for a view model, owned by the host window.
    /// </summary>
    public class SceneWindowLauncher : IMeshVisitor
    {
        private readonly IntPtr ownerHandle;

        private System.Windows.Window window;

        public SceneWindowLauncher(IntPtr ownerHandle)
        {
            this.ownerHandle = ownerHandle;
        }
        
        public void Visit(SceneViewModel viewModel)
        {
            // At most one scene window stays open; on the first call the field is null and nothing
            // is closed.
            this.window?.Close();

            this.window = new SceneWindow
                {
                    DataContext = viewModel
                };

            // The host window is a native handle, so ownership is set through WindowInteropHelper,
            // and it is set before Show.
            new WindowInteropHelper(this.window).Owner = this.ownerHandle;
            
            this.window.Show();
        }
    }
}
