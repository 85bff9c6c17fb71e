using Eltador.AssetEditing.Common;
using Eltador.AssetEditing.Gltf;
using Eltador.AssetEditing.Localization;
using GlmSharp;
using System;
using System.Windows;

namespace Eltador.AssetEditing.Common.Gui
{
    /// <summary>
    /// A view model for the scale section in the asset properites view.
    /// </summary>
    public class AssetScaleViewModel : ObservableObject
    {
        private readonly IActiveAssetProjectProvider _activeAssetProjectProvider;

        private vec3 _modelSize;

        /// <summary>
        /// Create an <see cref="AssetScaleViewModel"/>.
        /// </summary>
        /// <param name="activeAssetProjectProvider">The <see cref="IActiveAssetProjectProvider"/> used to fetch the scale.</param>
        public AssetScaleViewModel(IActiveAssetProjectProvider activeAssetProjectProvider)
        {
            _activeAssetProjectProvider = activeAssetProjectProvider;

            // Weak handlers let the provider keep this view model without holding it alive.
            WeakEventManager<IActiveAssetProjectProvider, EventArgs>.AddHandler(_activeAssetProjectProvider, nameof(IActiveAssetProjectProvider.OnActiveProjectSet), ActiveAssetProjectProvider_OnActiveProjectSet);
            WeakEventManager<IActiveAssetProjectProvider, AssetProjectModifiedEventArgs>.AddHandler(_activeAssetProjectProvider, nameof(IActiveAssetProjectProvider.OnActiveProjectModified), ActiveAssetProjectProvider_OnActiveProjectModified);
        }

        private void ActiveAssetProjectProvider_OnActiveProjectSet(object sender, EventArgs e)
        {
            UpdateModelSize();
        }

        private void ActiveAssetProjectProvider_OnActiveProjectModified(object sender, AssetProjectModifiedEventArgs e)
        {
            // Only source model changes alter ModelSize; a scale change is announced by the Scale
            // setter.
            if (e.ModifiedArea == AssetProjectModifiedSection.SourceModel)
            {
                UpdateModelSize();
            }
        }

        private void UpdateModelSize()
        {
            GltfData gltfData = _activeAssetProjectProvider.GetSourceModel();

            if (gltfData?.Data != null)
            {
                using (ByteListStream gltfStream = new ByteListStream(gltfData.Data))
                {
                    ModelSize = GltfGeometryParser.GetAssetSize(gltfStream);
                }
            }
            else
            {
                // With no source model the size is zero, so the effective sizes read 0 and setting
                // one divides by zero.
                ModelSize = new vec3();
            }
        }

        /// <summary>
        /// Fetches and stores the model size.
        /// </summary>
        public vec3 ModelSize
        {
            get => _modelSize;
            set
            {
                // Change notifications fire only when the size actually differs.
                if (SetPropertyAndNotifyOnChanged(ref _modelSize, value))
                {
                    OnSizeChanged();
                }
            }
        }

        /// <summary>
        /// The scaling factor. Fetches and stores the value via the <see cref="IActiveAssetProjectProvider"/>.
        /// </summary>
        public float Scale
        {
            get => _activeAssetProjectProvider.GetScalingFactor();
            set
            {
                // Zero and negative scales are rejected because the effective size setters divide
                // through the scale.
                if (value <= 0 || float.IsNaN(value) || float.IsInfinity(value))
                {
                    throw new ArgumentOutOfRangeException(Localization.Common.Scale_NotPositiveError_Name);
                }

                _activeAssetProjectProvider.SetScalingFactor(value);

                OnSizeChanged();
                NotifyOnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// The effective size in X dimension. (Scale * <see cref="ModelSize"/>).
        /// </summary>
        public float EffectiveSizeX
        {
            get => Scale * ModelSize.x;
            // Example: a model 2 units wide, set to width 5, gives Scale 2.5, which also scales Y
            // and Z.
            set => Scale = value / ModelSize.x;
        }

        /// <summary>
        /// The effective size in Y dimension. (Scale * <see cref="ModelSize"/>).
        /// </summary>
        public float EffectiveSizeY
        {
            get => Scale * ModelSize.y;
            set => Scale = value / ModelSize.y;
        }

        /// <summary>
        /// The effective size in Z dimension. (Scale * <see cref="ModelSize"/>).
        /// </summary>
        public float EffectiveSizeZ
        {
            get => Scale * ModelSize.z;
            set => Scale = value / ModelSize.z;
        }

        /// <summary>
        /// The effective size. (Scale * <see cref="ModelSize"/>).
        /// </summary>
        public vec3 EffectiveSize
        {
            get => new vec3(EffectiveSizeX, EffectiveSizeY, EffectiveSizeZ);
        }

        /// <summary>
        /// Triggers the ObservableObject.PropertyChanged events for all properties related to the size
        /// </summary>
        protected void OnSizeChanged()
        {
            NotifyOnPropertyChanged(nameof(ModelSize));
            NotifyOnPropertyChanged(nameof(EffectiveSize));
            NotifyOnPropertyChanged(nameof(EffectiveSizeX));
            NotifyOnPropertyChanged(nameof(EffectiveSizeY));
            NotifyOnPropertyChanged(nameof(EffectiveSizeZ));
        }
    }
}
