namespace Eltador.License.Dto
{
    /// <summary>
    /// Details of the client host sent with licence requests.
    /// </summary>
    public class LicenseClientMetadata
    {
        /// <summary>
        /// The host application, e.g. the CAD program the plug-in runs in.
        /// </summary>
        public string Cad { get; set; }

        public string EltadorVersion { get; set; }

        public string MachineName { get; set; }

        public string UserName { get; set; }
    }
}
