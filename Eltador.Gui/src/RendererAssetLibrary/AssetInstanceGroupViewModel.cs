/*
 * Wraps an observable collection of renderer asset instances as one group and lazily loads their
 * parent asset through a factory keyed by the first instance's renderer id. Variant, ParentAsset
 * and IsEditable start the load on first read and return null or false until it completes.
 * Completion raises change notifications so bindings read these values again. Collection changes
 * re-raise ItemCount and VariantId, and Dispose removes that subscription.
 */
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Gui.Assets;
using Eltador.Renderer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Gui.RendererAssetLibrary
{
    public sealed class AssetInstanceGroupViewModel : ObservableObject, IEnumerable<AssetInstanceViewModel>, IDisposable
    {
        private readonly Func<RendererInstanceId, Task<AssetViewModel>> _assetFactory;
        private readonly ReadOnlyObservableCollection<object> _assetInstances;
        /// <summary>
        /// Guards creation of _assetTask, so concurrent first reads start only one load.
        /// </summary>
        private readonly object _syncRoot = new object();
        private Task<AssetViewModel> _assetTask;

        public int ItemCount => _assetInstances.Count;

        public Guid VariantId
        {
            // Guid.Empty when the group is empty.
            get { return this.FirstOrDefault()?.VariantId ?? Guid.Empty; }
        }

        public VariantViewModel Variant
        {
            get
            {
                if (!EnsureInitialized())
                {
                    return null;
                }

                // SingleOrDefault throws if two variants of the asset share this id.
                return _assetTask.Result.Variants.SingleOrDefault(v => v.VariantId == VariantId);
            }
        }

        public AssetViewModel ParentAsset
        {
            get
            {
                if (!EnsureInitialized())
                {
                    return null;
                }

                return _assetTask.Result;
            }
        }
        
        public bool IsEditable
        {
            get
            {
                if (!EnsureInitialized())
                {
                    return false;
                }
                
                var parentAsset = _assetTask.Result;

                // A lone variant without material customization leaves nothing to edit.
                if (parentAsset.Variants.Length == 1 && !parentAsset.Variants[0].HasMaterialCustomization)
                {
                    return false;
                }

                if (parentAsset.State == AssetState.Deprecated)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Null before the first load starts. Holds the task's AggregateException when the load
        /// faulted.
        /// </summary>
        public Exception LoadError => _assetTask?.Exception;

        public AssetInstanceGroupViewModel(
            ReadOnlyObservableCollection<object> assetInstancesCollection,
            Func<RendererInstanceId, Task<AssetViewModel>> assetFactory)
        {
            _assetFactory = assetFactory;
            // ReadOnlyObservableCollection exposes CollectionChanged publicly only through the
            // interface, hence the casts here and in Dispose.
            _assetInstances = assetInstancesCollection ?? throw new ArgumentNullException(nameof(assetInstancesCollection));
            ((INotifyCollectionChanged)_assetInstances).CollectionChanged += AssetInstanceGroupViewModel_CollectionChanged;
        }

        public IEnumerator<AssetInstanceViewModel> GetEnumerator()
        {
            // Cast throws if the collection holds anything other than AssetInstanceViewModel.
            return _assetInstances.Cast<AssetInstanceViewModel>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            ((INotifyCollectionChanged)_assetInstances).CollectionChanged -= AssetInstanceGroupViewModel_CollectionChanged;
        }

        private bool EnsureInitialized()
        {
            lock (_syncRoot)
            {
                if (_assetTask == null)
                {
                    // First throws on an empty collection, so the group must hold an instance when
                    // these properties are first read.
                    _assetTask = _assetFactory.Invoke(this.First().RendererInstanceId);
                    // The continuation runs on the scheduler current at first read and fires for
                    // faulted and canceled loads too.
                    _assetTask.ContinueWith(HandleLoadCompleted, TaskScheduler.Current);
                }
            }

            // False while the load is running or after it failed.
            return _assetTask.Status == TaskStatus.RanToCompletion;
        }

        private void HandleLoadCompleted(Task<AssetViewModel> task)
        {
            // Canceled loads also take this branch and raise LoadError.
            if (task.Status != TaskStatus.RanToCompletion)
            {
                RaisePropertyChanged(nameof(LoadError));
            }
            else
            {
                RaisePropertyChanged(nameof(IsEditable));
                RaisePropertyChanged(nameof(Variant));
                RaisePropertyChanged(nameof(ParentAsset));
            }
        }

        private void AssetInstanceGroupViewModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ItemCount));
            RaisePropertyChanged(nameof(VariantId));
        }
    }
}
