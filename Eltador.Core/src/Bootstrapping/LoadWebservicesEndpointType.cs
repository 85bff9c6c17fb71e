using System;
using System.ComponentModel;
using Eltador.EltadorSettings;
using Eltador.Endpoints;

namespace Eltador.Bootstrapping
{
    /// <summary>
    /// Points the web-service endpoints at the environment the project settings name, at start and
    /// whenever <see cref="IProjectSettings.WebservicesEndpoint"/> changes.
    /// </summary>
    public class LoadWebservicesEndpointType
    {
        private readonly IProjectSettings _projectSettings;
        private readonly IWebServiceEndpoints _webServiceEndpoints;

        public LoadWebservicesEndpointType(IProjectSettings projectSettings, IWebServiceEndpoints webServiceEndpoints)
        {
            _projectSettings = projectSettings;
            _webServiceEndpoints = webServiceEndpoints;
            ApplyEndpointType();
            _projectSettings.PropertyChanged += ProjectSettings_OnPropertyChanged;
        }

        private void ProjectSettings_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IProjectSettings.WebservicesEndpoint))
            {
                ApplyEndpointType();
            }
        }

        private void ApplyEndpointType()
        {
            _webServiceEndpoints.SetCurrentEndpointType(ToEndpointType(_projectSettings.WebservicesEndpoint));
        }

        private static EndpointType ToEndpointType(PluginEndpointType endpointType)
        {
            switch (endpointType)
            {
                case PluginEndpointType.Production: return EndpointType.Production;
                case PluginEndpointType.Sandbox: return EndpointType.Sandbox;
                case PluginEndpointType.Local: return EndpointType.Local;
                default: throw new ArgumentOutOfRangeException(nameof(endpointType), endpointType, null);
            }
        }
    }
}
