using Eltador.FileSystem;
using System;

namespace Eltador.ContentTooling.Common.Authentication
{
    using Eltador.Endpoints;
    using System;
    using System.IO;

    /// <summary>
    /// Web service endpoints which remember the endpoint selected at the last login.
    /// </summary>
    public class WebServiceEndpointsWrapper : WebServicesEndpoints

    {
        /// <summary>
        /// Path to the config file which stores information on which endpoint to use on next login.
        /// </summary>
        private static readonly string EndpointConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador", "toolsEndpoint.json");

        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// The <see cref="EndpointType"/> the user selected at the last login.
        /// </summary>
        public EndpointType LastUsedEndpoint
        {
            get
            {
                try
                {
                    var text = _fileSystemProvider.ReadAllText(EndpointConfigPath);
                    // Parsing ignores case, so a file holding "default" is accepted; numeric text
                    // also parses, even to a value that is not a named member.
                    return (EndpointType)Enum.Parse(typeof(EndpointType), text, true);
                }
                catch
                {
                    // A missing, unreadable or invalid file all fall back to Default, so the first
                    // start needs no file.
                    return EndpointType.Default;
                }
            }
            // Write errors are swallowed, so a failed save never blocks login; the next read then
            // finds the old value or Default.
            private set
            {
                try
                {
                    _fileSystemProvider.WriteAllText(EndpointConfigPath, value.ToString());
                }
                catch
                {
                    // Nothing to do here, the user's settings are unsavable so we use the default endpoint on next login
                }
            }
        }

        public WebServiceEndpointsWrapper(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        /// <inheritdoc />
        public new void SetCurrentEndpointType(EndpointType endpointType)
        {
            // The new modifier hides the base method, so only calls through this type also save
            // the endpoint; calls through the base type skip the file.
            base.SetCurrentEndpointType(endpointType);

            // Also store the current endpoint in a file so we can restore the inital dialog state even after restarting the application.
            LastUsedEndpoint = endpointType;
        }
    }
}
