/*
 * Extends the authentication endpoint set so that each endpoint chosen through
 * SetCurrentEndpointType is also saved to a text file in local application data. LastUsedEndpoint
 * reads that file back and falls back to CadServices when the file cannot be read or parsed.
 */
using System;
using System.IO;
using Eltador.Common.FileSystem;
using Eltador.Endpoints;

namespace Eltador.ContentTooling.Common.Authentication
{
    public class AllWebServicesEndpointsWrapper : Eltador.WebServices.Adapters.Authentication.AllEndpoints
    {
        private readonly IFileSystemProvider fileSystemProvider;
        public AllWebServicesEndpointsWrapper(IFileSystemProvider fileSystemProvider)
        {
            this.fileSystemProvider = fileSystemProvider;
        }

        private static readonly string endpointNameFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyConstants.NameForFileSystemAccess, ApplicationConstants.TitleCodeExpanded);

        public EndpointType LastUsedEndpoint
        {
            get
            {
                try
                {
                    var endpoint = fileSystemProvider.ReadTextFile(endpointNameFile);
                    // Parsing ignores case, so "cadservices" yields CadServices; a missing file,
                    // empty text or unknown name all reach the catch.
                    return (EndpointType)Enum.Parse(typeof(EndpointType), endpoint, true);
                }
                catch
                {
                    return EndpointType.CadServices;
                }
            }
            private set
            {
                // Write errors are swallowed, so a failed save never undoes the endpoint switch.
                try
                {
                    fileSystemProvider.WriteTextFile(endpointNameFile, value.ToString());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Because of 'new', calls made through a base-typed reference run only the base method and
        /// save nothing.
        /// </summary>
        public new void SetCurrentEndpointType(EndpointType endpointType)
        {
            base.SetCurrentEndpointType(endpointType);
            this.LastUsedEndpoint = endpointType;
        }
    }
}
