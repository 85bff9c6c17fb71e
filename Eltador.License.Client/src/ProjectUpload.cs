/*
 * Bundles a project's bytes with its name and version string for an upload; all three values are
 * set once in the constructor and exposed only through getters.
 */
namespace LicenseClient
{
    public class ProjectUpload
    {
        /// <summary>
        /// The array is stored by reference, so later changes the caller makes to it show through
        /// Content.
        /// </summary>
        private readonly byte[] content;
        private readonly string projectName;
        private readonly string eltadorVersion;

        public ProjectUpload(byte[] content, string projectName, string eltadorVersion)
        {
            this.content = content;
            this.projectName = projectName;
            this.eltadorVersion = eltadorVersion;
        }

        public byte[] Content
        {
            get
            {
                return content;
            }
        }

        public string ProjectName
        {
            get
            {
                return projectName;
            }
        }

        public string EltadorVersion
        {
            get
            {
                return eltadorVersion;
            }
        }
    }
}
