using System;

namespace Eltador.Sollavex.Plugin.Api.LowLevel
{
    /// <summary>
    /// Base of the wrappers that hand callbacks to the native host: it keeps the callback container
    /// referenced while the host holds it, and unregisters it on dispose.
    /// </summary>
    public abstract class UnmanagedCallbackHandler<TCallbacks> : IDisposable
    {
        private TCallbacks _callbacks;
        private bool _registered;

        protected void InitializeUnmanagedCallbacks()
        {
            _callbacks = CreateCallbackContainer();
            RegisterCallbacks(_callbacks);
            _registered = true;
        }

        protected abstract TCallbacks CreateCallbackContainer();

        protected abstract void RegisterCallbacks(TCallbacks callbacks);

        protected abstract void UnregisterCallbacks();

        public void Dispose()
        {
            if (!_registered)
                return;

            _registered = false;
            UnregisterCallbacks();
            _callbacks = default;
        }
    }
}
