/*
 * Export action for a web standalone export, reported as the WebStandalone export type and
 * recording only the file size as a long.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class WebStandaloneExportUserAction : ExportUserAction
    {
        public override UserExportTypes ExportType => UserExportTypes.WebStandalone;

        [DataMember]
        public long FileSize { get; private set; }
        
        public WebStandaloneExportUserAction(long fileSize)
        {
            FileSize = fileSize;
        }
    }
}
