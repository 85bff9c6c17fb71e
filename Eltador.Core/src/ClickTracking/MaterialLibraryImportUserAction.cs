/*
 * Serializable user action for a material library import, tagged MaterialLibraryImport and
 * carrying only the material's Guid.
 */
using System;
using System.Runtime.Serialization;
using Eltador.Assets;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class MaterialLibraryImportUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.MaterialLibraryImport;

        [DataMember]
        public Guid MaterialId { get; private set; }

        public MaterialLibraryImportUserAction(Guid materialId)
        {
            MaterialId = materialId;
        }
    }
}
