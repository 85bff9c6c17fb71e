using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using Eltador.Assets;
using Eltador.Cad.Assets;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// View model wrapping a single asset variant and providing UI-related
    /// functionality around it.
    /// </summary>
    public class VariantViewModel : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariantViewModel"/>
        /// class.
        /// </summary>
        /// <param name="favoritesManager">Provides favorites related data and functionality.</param>
        /// <param name="assetStaticData">The asset's static data.</param>
        public VariantViewModel(IFavoritesManager favoritesManager, AssetStaticData assetStaticData)
        {
            _favoritesManager = favoritesManager;
            StaticData = assetStaticData;
            
            // A weak handler keeps the favorites manager from holding this view model alive after
            // the grid drops it.
            WeakEventManager<IFavoritesManager, VariantChangedEventArgs>.AddHandler(
                _favoritesManager,
                nameof(IFavoritesManager.VariantFavoriteStateChanged),
                OnVariantFavoriteChanged);
        }

        /// <summary>
        /// Gets the asset's (subscription) ID.
        /// </summary>
        /// <value>Id of the asset.</value>
        public Guid AssetId { get; init; }

        /// <summary>
        /// Gets the variant's ID.
        /// </summary>
        /// <value>Id of the variant.</value>
        public Guid VariantId { get; init; }

        /// <summary>
        /// Gets the source the variant is from.
        /// </summary>
        /// <value>The source of the variant.</value>
        public AssetSourceType Source { get; init; }

        /// <summary>
        /// Gets the static data used to load the variant's thumbnail.
        /// </summary>
        /// <value>The asset's static data.</value>
        public AssetStaticData StaticData { get; }

        /// <summary>
        /// Gets the name of the variant.
        /// </summary>
        /// <value>Name of the variant.</value>
        public string Name { get; init; }

        /// <summary>
        /// Gets the description of the variant.
        /// </summary>
        /// <value>Description of the variant.</value>
        public string Description { get; init; }

        /// <summary>
        /// Gets the variant's thumbnail image. The first access starts loading
        /// the thumbnail; until it has been loaded, null is returned.
        /// </summary>
        /// <value>The variants thumbnail or null if no thumbnail is loaded.</value>
        public BitmapSource Thumbnail
        {
            get
            {
                // The load starts lazily on first read, so variants never displayed never fetch a
                // thumbnail.
                if(_thumbnailTask == null)
                {
                    _thumbnailTask = StaticData.GetThumbnailAsync(VariantId);
                    // The continuation runs on the capturing synchronization context so change
                    // notifications reach the UI on its own thread; this getter must therefore
                    // first be read from the UI thread.
                    _thumbnailTask.ContinueWith(HandleThumbnailLoadComplete, TaskScheduler.FromCurrentSynchronizationContext());
                }

                // Until the task succeeds, null is returned; a faulted or canceled load stays null
                // and is never retried.
                if(!IsThumbnailLoaded)
                {
                    return null;
                }

                // Result does not block here, since the status check above guarantees the task
                // already ran to completion.
                return _thumbnailTask.Result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the variant's thumbnail has been
        /// loaded successfully.
        /// </summary>
        /// <value>
        /// <c>true</c> if the thumbnail has been loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsThumbnailLoaded => _thumbnailTask?.Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Gets a value indicating whether the variant is marked as a favorite.
        /// </summary>
        /// <value><c>true</c> if the variant is a favorite; otherwise, <c>false</c>.</value>
        public bool IsFavorite => _favoritesManager.IsFavorite(VariantId);

        /// <summary>
        /// Gets a value indicating whether the variant is new.
        /// </summary>
        /// <value><c>true</c> of the variant is new; otherwise, <c>false</c>.</value>
        public bool IsNew { get; init; }

        /// <summary>
        /// Gets a value indicating whether the variant has material overrides.
        /// </summary>
        /// <value>
        /// <c>true</c> of the variant has material overrides; otherwise,
        /// <c>false</c>.
        /// </value>
        public bool HasMaterialCustomization { get; init; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the variant should be
        /// displayed selected. This is a UI setting only.
        /// </summary>
        /// <value><c>true</c> if the variant is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for
        /// <see cref="VariantViewModel.Thumbnail"/> and
        /// <see cref="VariantViewModel.IsThumbnailLoaded"/> if the task completed.
        /// </summary>
        /// <param name="task">The thumbnail task.</param>
        private void HandleThumbnailLoadComplete(Task<BitmapSource> task)
        {
            // Notifies on any completion, including faults; bindings then re-read and still see
            // null for a failed load.
            if(task.IsCompleted)
            {
                RaisePropertyChanged(nameof(Thumbnail));
                RaisePropertyChanged(nameof(IsThumbnailLoaded));
            }
        }

        /// <summary>
        /// Event handler for the
        /// <see cref="IFavoritesManager.VariantFavoriteStateChanged" /> event.
        /// </summary>
        /// <param name="sender">Parameter not used.</param>
        /// <param name="e">The event data.</param>
        private void OnVariantFavoriteChanged(object sender, VariantChangedEventArgs e)
        {
            // The event is raised for every variant, so only the matching one refreshes its
            // favorite state.
            if(e.VariantId == this.VariantId)
                RaisePropertyChanged(nameof(IsFavorite));
        }

        /// <summary>
        /// Local reference to the favorites manager.
        /// </summary>
        private readonly IFavoritesManager _favoritesManager;

        /// <summary>
        /// The thumbnail loading task, started on first access of
        /// <see cref="Thumbnail"/>.
        /// </summary>
        private Task<BitmapSource> _thumbnailTask;

        /// <summary>
        /// Value of the <see cref="IsSelected"/> property.
        /// </summary>
        private bool _isSelected;
    }
}
