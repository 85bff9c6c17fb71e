using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    /// <summary>
    /// A finished export; <see cref="ExportType"/> tells which.
    /// </summary>
    [DataContract]
    public abstract class ExportUserAction : UserAction
    {
        public override UserActionType ActionType => UserActionType.Export;

        public abstract UserExportTypes ExportType { get; }
    }
}
