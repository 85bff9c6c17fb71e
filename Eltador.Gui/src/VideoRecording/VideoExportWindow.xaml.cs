/*
 * Code-behind for the video export dialog, with the view model as its data context. The export
 * handler asks for a target file and links a cancellation source to a new progress info. It then
 * starts the view model's export, shows the renderer progress window and hides itself while
 * awaiting. The dialog closes on success or cancellation. Any other failure re-shows it, completes
 * the progress info and rethrows to outer handlers, which show a localized error chosen by
 * exception type and renderer error code and log the exception.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using Unity;
using Microsoft.Win32;
using Eltador.ClickTracking;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Progress;
using Eltador.Localization;
using Eltador.License;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.VideoRecording;

namespace Eltador.Gui.VideoRecording
{
    using Commands = Eltador.Localization.Commands;
    public partial class VideoExportWindow : DialogWindow
    {
        private Func<IProgressInfo> _progressInfoFactory;
        private IRendererProgressWindowFactory _rendererProgressWindowFactory;
        private VideoExportViewModel _videoExportViewModel;
        private ILogger _logger;

        /// <summary>
        /// Runs from the constructor before InitializeComponent, so the view model is already the
        /// DataContext when the XAML loads.
        /// </summary>
        [InjectionMethod]
        public void SetupDependencies(
            Func<IProgressInfo> progressInfoFactory, IRendererProgressWindowFactory rendererProgressWindowFactory,
            VideoExportViewModel videoExportViewModel, ILogger logger)
        {
            this._progressInfoFactory = progressInfoFactory;
            this._rendererProgressWindowFactory = rendererProgressWindowFactory;
            this._logger = logger;

            DataContext = _videoExportViewModel = videoExportViewModel;
        }

        public VideoExportWindow()
        {
            DependencyInjector.InjectDependencies(this);

            InitializeComponent();
        }

        private void Close_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// An async void event handler, so every exception is handled inside it. The rethrow in the
        /// inner catch reaches the outer catches.
        /// </summary>
        private async void ExportVideo(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = _videoExportViewModel.LastSaveFolder,
                FileName = VideoExporter.DefaultFilename,
                Filter = VideoExporter.GetFileSelectFilter(_videoExportViewModel.RecordBitrateMode.ActiveValue),
                Title = Commands.VideoExport_Save_Title
            };

            // ShowDialog returns a nullable bool, and both false and null end the handler before
            // any cancellation source is created.
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                var progressInfo = _progressInfoFactory();
                // Lets the progress UI cancel the export through this source's token.
                progressInfo.SetCancellationTokenSource(cancellationTokenSource);

                try
                {
                    var exportTask = _videoExportViewModel.ExportVideoAsync(saveFileDialog.FileName, progressInfo, cancellationTokenSource.Token);
                    // The view model runs synchronously up to its first await. A fault there is
                    // raised before the progress window appears and the dialog hides.
                    if (exportTask.IsFaulted)
                    {
                        // Don't know why this is necessary, but apparently exceptions don't bubble up
                        // from exportTask without it.
                        throw exportTask.Exception.InnerException;
                    }

                    _rendererProgressWindowFactory.ShowProgress(progressInfo);
                    Hide();

                    await exportTask;

                    Close();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation closes the dialog without any error message.
                    Close();
                }
                catch
                {
                    // The dialog becomes visible again for the error box, and Complete is called
                    // on the progress info before the exception goes on to the outer catches.
                    Show();
                    progressInfo.Complete();
                    throw;
                }
            }
            catch (EltadorLicenseInvalidException exception)
            {
                // The filtered renderer catches are tried in order, so INVALID_PARAMETER and
                // INVALID_OPERATION get their own texts and any other renderer error code gets the
                // generic export error.
                ShowErrorMessage(exception, string.Format(Commands.Shared_Unlicensed_Body, Commands.VideoExport_Title));
            }
            catch (EltadorRendererException exception) when (exception.ErrorCode == EltadorResult.INVALID_PARAMETER)
            {
                ShowErrorMessage(exception, Commands.VideoExport_InvalidParameterError);
            }
            catch (EltadorRendererException exception) when (exception.ErrorCode == EltadorResult.INVALID_OPERATION)
            {
                ShowErrorMessage(exception, string.Format(Commands.Shared_Error_InvalidOperation_Body, Commands.VideoExport_Title));
            }
            catch (EltadorRendererException exception)
            {
                ShowErrorMessage(exception, Commands.VideoExport_Error);
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception, exception.Message);
            }
            finally
            {
                // Disposed on every path after the save dialog is confirmed, including
                // cancellation and errors.
                cancellationTokenSource.Dispose();
            }
        }

        private void ShowErrorMessage(Exception ex, string message)
        {
            // MessageBox.Show blocks, so the exception is logged only after the user dismisses the
            // box.
            MessageBox.Show(this, message, Commands.VideoExport_Title,
                MessageBoxButton.OK, MessageBoxImage.Hand);
            _logger.LogException(ex);
        }
    }
}
