using System;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// A collection of Cad specific <see cref="ExportId"/> mapped to renderer specific <see cref="AssetMaterialId"/>s
    /// </summary>
    public interface IEltadorMaterialCollection
    {
        /// <summary>
        /// Retrieves the eltador ID for the material with the provided cad specific material id.
        /// If the material has not been exported, this will export the material.
        /// </summary>
        /// <param name="materialId">Cad specific id matching the material definition in Cad</param>
        int GetId(ExportId materialId);

        /// <summary>
        /// Returns true and outputs the eltador id for this cad exported material id
        /// </summary>
        /// <param name="materialId">Cad specific id matching the material definition in Cad</param>
        /// <param name="eltadorId">Eltador id matching the corresponding material definition in Eltador</param>
        bool HasId(ExportId materialId, out int eltadorId);

        /// <summary>
        /// Removes the renderer material with the provided cad specific material id and outputs its eltador id.
        /// </summary>
        /// <param name="materialId">Cad specific id matching the material definition in Cad</param>
        /// <param name="eltadorId">Eltador id which the material links to if this a valid material</param>
        bool RemoveId(ExportId materialId, out int eltadorId);

        /// <summary>
        /// Sends the default material(s) to the renderer
        /// </summary>
        void SendDefaultMaterials(IEltadorWorldApi worldApi);

        /// <summary>
        /// Clears all local cached data material data
        /// </summary>
        void Clear();

        /// <summary>
        /// Raised when a renderer specific material is sent to the server
        /// </summary>
        event EventHandler<MaterialAddedEventArgs>? MaterialAdded;
    }
}
