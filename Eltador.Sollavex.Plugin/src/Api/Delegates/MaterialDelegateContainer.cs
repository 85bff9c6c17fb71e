namespace Eltador.Sollavex.Plugin.Api.Delegates
{
    /// <summary>
    /// The material callbacks handed to the host in one struct (IHostApi.RegisterMaterialEvents);
    /// the delegates must stay referenced while registered.
    /// </summary>
    public readonly struct MaterialDelegateContainer
    {
        public readonly ParameterlessEventHandler OnMaterialListChanged;
        public readonly ParameterlessEventHandler OnMaterialListFromExternalDocumentsChanged;
        public readonly ParameterlessEventHandler OnMaterialContentChanged;

        public MaterialDelegateContainer(ParameterlessEventHandler onMaterialListChanged,
            ParameterlessEventHandler onMaterialListFromExternalDocumentsChanged, ParameterlessEventHandler onMaterialContentChanged)
        {
            OnMaterialListChanged = onMaterialListChanged;
            OnMaterialListFromExternalDocumentsChanged = onMaterialListFromExternalDocumentsChanged;
            OnMaterialContentChanged = onMaterialContentChanged;
        }
    }
}
