namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// Finishes the upload of a package to the user's account.
    /// </summary>
    public class AccountUploadPackageData
    {
        public string ProjectName { get; set; }

        public string EltadorVersion { get; set; }

        public string Title { get; set; }
    }
}
