using System.Net.Http;
using Eltador.WebServices.Adapters.Core;

namespace LicenseClient
{
    /// <summary>
    /// Plain settings holder; every property stays null until set.
    /// </summary>
    public class ProjectSettings
    {
        private string projectName;
        private string version;
        private string title;

        public ProjectSettings() { }

        public string ProjectName { get => this.projectName; set => this.projectName = value; }
        /// <summary>
        /// EltadorVersion reads and writes the version field.
        /// </summary>
        public string EltadorVersion { get => this.version; set => this.version = value; }
        public string Title { get => this.title; set => this.title = value; }
    }
}
