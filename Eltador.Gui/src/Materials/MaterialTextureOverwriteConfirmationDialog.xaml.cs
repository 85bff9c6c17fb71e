using System;
using System.IO;
using System.Windows;
using Eltador.Execution;

namespace Eltador.Gui.Materials
{
    public partial class MaterialTextureOverwriteConfirmationDialog : DialogWindow
    {
        public IProcessProvider _processProvider { get; private set; }

        /// <summary>
        /// The file path is the dialog's DataContext, set by the factory; anything other than a
        /// string here throws an InvalidCastException.
        /// </summary>
        string Filepath => (string)DataContext;

        public string Filename
        {
            get
            {
                // An unset DataContext gives an empty name instead of passing null to
                // Path.GetFileName.
                if (String.IsNullOrEmpty(Filepath))
                    return String.Empty;
                
                return System.IO.Path.GetFileName(Filepath);
            }
        }
        
        public MaterialTextureOverwriteConfirmationDialog(IProcessProvider processProvider)
        {
            _processProvider = processProvider;
            InitializeComponent();
        }

        void OverwriteButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Without a path there is no folder to open, so the link does nothing.
            if (String.IsNullOrEmpty(Filepath))
                return;
            
            //As it is only a convenience to open a directory to see the conflicting texture file
            //don't worry about possible security vulnerability that arise from opening a process
            //directly without sandboxing it e.g. directory path being specially crafted to execute
            //a shell command to do system-wide damage
            try
            {
                // Opens the containing folder, not the texture file itself.
                _processProvider.Start(Path.GetDirectoryName(Filepath));
            }
            // Swallow exceptions since if we cannot open the path, the user can just do it manually
            catch{}
        }
    }
}
