using System;
using Eltador.Materials.ExchangeableImport;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// A special importer which supports the <see cref="MaterialImported"/> event.
    /// After importing the event is immediately fired.
    /// </summary>
    public interface IProxyMaterialImporter : IMaterialImporter
    {
        /// <summary>
        /// This is fired after the import has been finished.
        /// </summary>
        event EventHandler<MaterialImportedEventArgs> MaterialImported;
    }
}
