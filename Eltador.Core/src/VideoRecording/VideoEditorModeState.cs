/*
 * Defines the video editor application mode. It is available only when the base conditions hold,
 * no view export is running and the projection mode setting is not orthographic. Changes to
 * settings, to the active renderer document or to export progress each re-raise IsAvailable
 * through weak subscriptions. Enabling shows the video path, and disabling leaves any entered
 * keyframe, stops the preview and hides the path. Either step returns false instead of throwing
 * when a call fails, and the engine stopping resets the mode's state.
 */
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using System;
using System.ComponentModel;
using System.Windows;

namespace Eltador.VideoRecording
{
    public class VideoEditorModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _instance;
        private readonly EltadorSettings.ISettingsDataProvider _settingsProvider;
        private readonly IVideoEditor _videoEditor;
        private readonly IViewExportManager _viewExportManager;

        public override GuiMode GuiMode => GuiMode.VideoEditor;

        public override bool IsAvailable => base.IsAvailable
            && !_viewExportManager.IsExportInProgress
            && _settingsProvider.CurrentSettingsData.GetValue<EltadorSettings.Setting.ProjectionMode, BasicTypes.ProjectionModes>() != BasicTypes.ProjectionModes.ORTHOGRAPHIC;

        public VideoEditorModeState(IEltadorInstance instance, EltadorSettings.ISettingsDataProvider settingsProvider, IVideoEditor videoEditor, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IViewExportManager viewExportManager)
            : base(rendererActiveDocumentObserver)
        {

            _instance = instance;
            // Weak subscriptions do not keep this state alive through the event sources it listens
            // to.
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);

            _settingsProvider = settingsProvider;
            _videoEditor = videoEditor;
            _viewExportManager = viewExportManager;

            // Any setting change re-raises IsAvailable, not just the projection mode.
            WeakEventManager<EltadorSettings.ObservableSettingsData, EltadorSettings.SettingChangedEventArgs>.AddHandler(
                _settingsProvider.CurrentSettingsData, nameof(EltadorSettings.ObservableSettingsData.SettingChanged),
                ObservableSettingsData_OnSettingChanged);
            // An empty property name registers for every property change of the observer, since
            // base availability depends on it.
            PropertyChangedEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, string.Empty);
            // Only changes to IsExportInProgress are observed on the export manager.
            PropertyChangedEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged, nameof(IViewExportManager.IsExportInProgress));
        }

        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            ResetState();
        }

        private void ObservableSettingsData_OnSettingChanged(object sender, EltadorSettings.SettingChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        /// <summary>
        /// Showing the path is the only renderer call on enable, and a failure makes the enable
        /// report false.
        /// </summary>
        protected override bool OnTryEnable()
        {
            return InvokeSafely(() =>
            {
                _videoEditor.SetVideoPathVisibility(true);
            });
        }

        protected override bool OnTryDisable()
        {
            return InvokeSafely(() =>
            {
                // The order is: leave the keyframe, stop the preview, hide the path. An exception
                // in any step skips the remaining ones and makes the disable report false.
                _videoEditor.LeaveEnteredKeyframe();
                _videoEditor.StopPreview();
                _videoEditor.SetVideoPathVisibility(false);
            });
        }

        /// <summary>
        /// The bare catch takes every exception type and discards it, reducing the outcome to a
        /// bool.
        /// </summary>
        private bool InvokeSafely(Action action)
        {
            try
            {
                action();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
