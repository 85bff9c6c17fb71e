/*
 * Counts how many instances use a placeholder model and raises NoInstancesLeft when that count is
 * zero while the model is unpinned. This happens either on the decrement that reaches zero or on
 * unpinning a model that has no instances. Pinning holds the event back until Unpin.
 */
using Eltador.RendererApi.DataModel;
using System;
using System.Threading;

namespace Eltador.RendererAssetLibrary
{
    public class PlaceholderModel
    {
        public uint Id { get; private set; }
        public PlaceholderData Data { get; private set; }

        private int _instanceCount;
        public int InstanceCount => _instanceCount;
        public void IncrementInstanceCount() => Interlocked.Increment(ref _instanceCount);
        /// <summary>
        /// Throws InvalidOperationException if the count is already zero. Otherwise the event fires
        /// only when this call takes the count from 1 to 0 and the model is not pinned.
        /// </summary>
        public void DecrementInstanceCount()
        {
            if (_instanceCount == 0)
            {
                throw new InvalidOperationException();
            }
            else if (Interlocked.Decrement(ref _instanceCount) == 0 && !IsPinned)
            {
                NoInstancesLeft?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPinned { get; private set; }
        public void Pin() => IsPinned = true;
        /// <summary>
        /// Unpinning a model that is not pinned does nothing, so the event cannot fire again from
        /// here.
        /// </summary>
        public void Unpin()
        {
            if (IsPinned)
            {
                IsPinned = false;
                if (_instanceCount == 0)
                {
                    NoInstancesLeft?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler NoInstancesLeft;

        public PlaceholderModel(uint modelId, PlaceholderData data)
        {
            Id = modelId;
            Data = data;
        }
    }
}
