/*
 * Shows the plug-in's yes/no, OK/cancel and acknowledgment message boxes with WPF, and its open
 * and save file dialogs with Microsoft.Win32, mapping the caller's DialogSeverity to a box icon.
 * Every dialog is shown inside the scope returned by WindowService.AllowModalDialog. The two file
 * dialogs first move themselves onto the EltadorDispatcher thread.
 */
using Eltador.Gui;
using Eltador.Gui.WindowManagement;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Eltador.Proxy.Plugin
{
    /// <summary>
    /// The native dialog service for hosts whose UI thread runs no Windows Forms message loop
    /// (SketchUp): message boxes and file dialogs are the WPF ones instead.
    /// </summary>
    public class NativeDialogServiceWithoutWinforms : NativeDialogService
    {
        public override bool RequestYesNo(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
        {
            // The using block disposes the AllowModalDialog scope when the box closes, and also
            // when Show throws.
            using (WindowService.AllowModalDialog())
            {
                // Any result other than Yes gives false.
                return MessageBox.Show(message, title, MessageBoxButton.YesNo, GetMessageBoxImage(dialogSeverity)) == MessageBoxResult.Yes;
            }
        }

        public override bool RequestOkCancel(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
        {
            using (WindowService.AllowModalDialog())
            {
                // Any result other than OK, including closing the box without pressing a button,
                // gives false.
                return MessageBox.Show(message, title, MessageBoxButton.OKCancel, GetMessageBoxImage(dialogSeverity)) == MessageBoxResult.OK;
            }
        }

        public override void RequestAcknowledgment(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
        {
            using (WindowService.AllowModalDialog())
            {
                // Only OK is offered, so the result carries nothing and is dropped.
                MessageBox.Show(message, title, MessageBoxButton.OK, GetMessageBoxImage(dialogSeverity));
            }
        }

        /// <summary>
        /// Like the base, a cancelled dialog yields an empty string.
        /// </summary>
        public override string RequestFileReadPath(IInteractionProvider invoker, PathRequest request)
        {
            // On the dispatcher thread, as the base's dialogs.
            if (!EltadorDispatcher.CheckAccess())
            {
                // The lambda calls this same method with the same arguments on the dispatcher
                // thread, and its return value is passed back to the caller.
                return EltadorDispatcher.Invoke(() => RequestFileReadPath(invoker, request));
            }

            using (WindowService.AllowModalDialog())
            {
                // FilterIndex is one-based in the WPF file dialogs, so a DefaultFileType of 1
                // selects the first filter pair. With Multiselect false, FileName holds a single
                // path.
                var dialog = new OpenFileDialog { Filter = request.FileTypes, FilterIndex = request.DefaultFileType, Multiselect = false, InitialDirectory = request.Directory, FileName = request.FileName, Title = request.Title };
                // ShowDialog returns a nullable bool, so both false and null count as cancelled.
                return dialog.ShowDialog() == true ? dialog.FileName : "";
            }
        }

        public override string RequestFileWritePath(IInteractionProvider invoker, string filter, string title, string defaultName,
            string initialDirectory = "", int filterIndex = 1)
        {
            // Same hand-off to the dispatcher thread as in RequestFileReadPath.
            if (!EltadorDispatcher.CheckAccess())
            {
                return EltadorDispatcher.Invoke(() => RequestFileWritePath(invoker, filter, title, defaultName, initialDirectory, filterIndex));
            }

            using (WindowService.AllowModalDialog())
            {
                // With the default filterIndex of 1, the first pair in filter is preselected. An
                // empty initialDirectory leaves the choice of start folder to the dialog.
                var dialog = new SaveFileDialog { Filter = filter, FilterIndex = filterIndex, Title = title, FileName = defaultName, InitialDirectory = initialDirectory };
                // Unlike the read path, a cancelled save dialog yields null.
                return dialog.ShowDialog() == true ? dialog.FileName : null;
            }
        }

        private static MessageBoxImage GetMessageBoxImage(DialogSeverity dialogSeverity)
        {
            switch (dialogSeverity)
            {
                case DialogSeverity.Informational:
                    return MessageBoxImage.Information;
                case DialogSeverity.Question:
                    return MessageBoxImage.Question;
                case DialogSeverity.Warning:
                    return MessageBoxImage.Warning;
                // Every other severity value ends here, so the box shows no icon.
                default:
                    return MessageBoxImage.None;
            }
        }
    }
}
