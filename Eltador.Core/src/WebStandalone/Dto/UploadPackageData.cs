namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// A web standalone package to upload.
    /// </summary>
    public class UploadPackageData
    {
        public string ProjectName { get; set; }

        public string EltadorVersion { get; set; }

        public byte[] Content { get; set; }
    }
}
