/*
 * Code-behind for the video timeline panel. It handles the export and keyframe-insertion commands,
 * and its filter handlers accept only keyframes that carry a given optional value. Services are
 * injected by DependencyInjector before InitializeComponent builds the XAML. The view model is
 * read from DataContext each time it is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Gui.Bootstrapping;
using Eltador.VideoRecording;
using Unity;

namespace Eltador.Gui.VideoRecording
{
    public partial class VideoTimelinePanel : UserControl
    {
        /// <summary>
        /// The cast throws if DataContext is of another type, and gives null when no DataContext is
        /// set.
        /// </summary>
        private VideoEditorViewModel ViewModel
            => (VideoEditorViewModel)this.DataContext;

        private VideoExporter _videoExporter;
        private VideoExportWindowFactory _videoExportWindowFactory;

        public static readonly RoutedCommand ExportVideoCommand = new RoutedCommand("ExportVideo", typeof(VideoTimelinePanel));

        /// <summary>
        /// Unity calls methods marked InjectionMethod to supply the panel's services.
        /// </summary>
        [InjectionMethod]
        public void SetupDependencies(VideoExporter videoExporter, VideoExportWindowFactory videoExportWindowFactory)
        {
            _videoExporter = videoExporter;
            _videoExportWindowFactory = videoExportWindowFactory;
        }

        public VideoTimelinePanel()
        {
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
        }

        private void ExportVideo_OnCanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is enabled only while the exporter reports that it can export.
            e.CanExecute = _videoExporter.CanExport();
        }

        private void ExportVideo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _videoExportWindowFactory.ShowDialog();
        }

        private void InsertKeyframe_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no view model, null == false is false, so insertion stays disabled.
            e.CanExecute = ViewModel?.IsPreviewing == false;
        }

        private void InsertKeyframe_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is int index)
            {
                // Clamps the index to a valid insert position. For example, with 3 keyframes, 7
                // becomes 3 (the end) and -2 becomes 0.
                index = Math.Max(0, Math.Min(ViewModel.Keyframes.Count, index));
                ViewModel.InsertKeyframe(index);
            }
            else
            {
                // A missing or non-int parameter adds the keyframe at the end.
                ViewModel.AppendKeyframe();
            }
        }

        private void Filter_Timestamp(object sender, KeyframeFilterEventArgs e)
        {
            e.Accept = e.Keyframe.Timestamp.HasValue;
        }

        private void Filter_TimeOfDay(object sender, KeyframeFilterEventArgs e)
        {
            e.Accept = e.Keyframe.TimeOfDay.HasValue;
        }

        /// <summary>
        /// Accepts keyframes that have a focal distance set.
        /// </summary>
        private void Filter_FocalPoint(object sender, KeyframeFilterEventArgs e)
        {
            e.Accept = e.Keyframe.FocalDistance.HasValue;
        }

        private void Filter_FOV(object sender, KeyframeFilterEventArgs e)
        {
            e.Accept = e.Keyframe.FieldOfView.HasValue;
        }


    }
}
