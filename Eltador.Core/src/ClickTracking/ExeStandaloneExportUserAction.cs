/*
 * Export action for an executable standalone export, reported as the ExeStandalone export type and
 * recording only the file size as a long.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class ExeStandaloneExportUserAction : ExportUserAction
    {
        public override UserExportTypes ExportType => UserExportTypes.ExeStandalone;

        [DataMember]
        public long FileSize { get; private set; }
        
        public ExeStandaloneExportUserAction(long fileSize)
        {
            FileSize = fileSize;
        }
    }
}
