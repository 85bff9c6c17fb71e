using Eltador.Sollavex.Plugin.Models;

using System;

namespace Eltador.Sollavex.Plugin.Api
{
    // The material API seems to be thread-independent. It mostly serves as a wrapper to the native material API
    // which seems to be reasonably thread safe.
    public interface IWrappedMaterialApi
    {
        /// <summary>
        /// Gets all material entries without their actual materials.
        /// </summary>
        /// <param name="fromExternalDocument">True for materials from other documents (e.g. references). False for materials from local documents.</param>
        MaterialEntry[] GetAllMaterialEntries(bool fromExternalDocument);
        /// <summary>
        /// Gets a material by native ID.
        /// </summary>
        NativeMaterial GetMaterial(int id);
        /// <summary>
        /// Unlike TryUpdateMaterial on the raw API, no success flag is returned here.
        /// </summary>
        void UpdateMaterial(NativeMaterial nativeMaterial);
        /// <summary>
        /// materialEntry is only meaningful when the call returns true.
        /// </summary>
        bool TryCreateMaterial(NativeMaterial nativeMaterial, out MaterialEntry materialEntry);
        /// <summary>
        /// Three separate events: local list changes, external document list changes, and edits to
        /// a material's content.
        /// </summary>
        event EventHandler<MaterialListChangedEventArgs> MaterialListChanged;
        event EventHandler<MaterialListChangedEventArgs> MaterialListFromExternalDocumentsChanged;
        event EventHandler<MaterialListChangedEventArgs> MaterialContentChanged;
    }
}
