namespace Eltador.Sollavex.Plugin.Api.Delegates
{
    /// <summary>
    /// The layer callbacks handed to the host in one struct (IHostApi.RegisterLayerEvents); the
    /// delegate must stay referenced while registered.
    /// </summary>
    public readonly struct LayerDelegateContainer
    {
        public readonly ParameterlessEventHandler OnLayersChanged;

        public LayerDelegateContainer(ParameterlessEventHandler onLayersChanged)
        {
            OnLayersChanged = onLayersChanged;
        }
    }
}
