/*
 * Keeps the renderer's movement mode and a mode-lock flag as bindable properties. A mode set
 * through the ActiveMode property is written to the renderer's "sp_fly" setting, while a mode
 * reported by the renderer only updates the stored value. When Eltador starts, the mode is reset
 * to fly mode and the renderer's movement-mode changes are subscribed to. Camera parameter changes
 * drive IsModeLocked.
 */
using JetBrains.Annotations;
using Eltador.RendererApi;
using System.ComponentModel;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer
{
    public class NavigationState : ObservableObject, INavigationState, INotifyPropertyChanged
    {
        #region Fields
        private readonly IEltadorInstance _eltadorInstance;
        private MovementMode _activeMode;
        private bool _isModeLocked;
        #endregion
        #region Properties
        public MovementMode ActiveMode
        {
            get => _activeMode;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the current
                // mode writes nothing to the renderer. The setting is "1" for FLY_MODE and "0" for
                // every other mode. If no settings API is available, the property still changes
                // but the renderer is not told.
                if(SetProperty(ref _activeMode, value))
                {
                    using var apiScope = _eltadorInstance.BeginApiScope();

                    if(apiScope.TryGetSettingsApi(out var settingsApi))
                        settingsApi.SetSettingsValue("sp_fly", (value == MovementMode.FLY_MODE ? 1 : 0).ToString());
                }
            }
        }
        public bool IsModeLocked 
        { 
            get => _isModeLocked;
            private set => SetProperty(ref _isModeLocked, value);
        }
        #endregion
        #region Constructors
        public NavigationState
        (
            IEltadorInstance eltadorInstance,
            IRendererCameraObserver rendererCameraObserver
        )
        {
             _eltadorInstance = eltadorInstance;
            // The initial fly mode is stored before subscribing, so the property has a value even
            // if the renderer never reports a change.
            _eltadorInstance.EltadorStarted += (_, __) => 
            {
                OnMovementModeChanged(MovementMode.FLY_MODE); 
                SubscribeToMovementModeChanges();
            };
            rendererCameraObserver.CameraParamsChanged += OnCameraParamsChanged;
        }
        #endregion
        #region Methods
        private void SubscribeToMovementModeChanges()
        {
            using var apiScope = _eltadorInstance.BeginApiScope();
            if (apiScope.TryGetCameraApi(out var cameraApi))
                cameraApi.SubscribeToMovementModeChanged(OnMovementModeChanged, out _);
        }

        private void OnMovementModeChanged(MovementMode movementMode)
        {
            // This assigns the field and raises the notification directly rather than using the
            // ActiveMode setter, so a mode coming from the renderer is not written back as
            // "sp_fly".
            _activeMode = movementMode;
            RaisePropertyChanged(nameof(ActiveMode));
        }

        [UsedImplicitly] // need to match .NET event signature
        private void OnCameraParamsChanged(object sender, CameraParamsChangedEventArgs e)
        {
            // The lock changes only when the update carries a projection type; otherwise the
            // previous value stays. For example, a switch to PANORAMA_ON_SPHERE sets the lock, and
            // a switch to any other projection clears it.
            if (e.CameraParams.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE))
                IsModeLocked = e.CameraParams.ProjectionType == ProjectionType.PANORAMA_ON_SPHERE;
        }
        #endregion
    }
}
