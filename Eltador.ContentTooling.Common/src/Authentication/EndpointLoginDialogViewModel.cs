using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Account.Authentication;
using Eltador.Endpoints;
using Eltador.FileSystem;
using Eltador.Gui.Authentication;


namespace Eltador.ContentTooling.Common.Authentication
{
    /// <summary>
    /// A LoginDialogViewModel which includes a user interface to let the user select a specific login endpoint.
    /// 
    /// This uses a <see cref="WebServiceEndpointsWrapper">WebServiceEndpointsWrapper</see> to store the endpoint.
    /// </summary>
    public class EndpointLoginDialogViewModel : ExtendedLoginDialogViewModel
    {
        private readonly WebServiceEndpointsWrapper _webServiceEndpointsWrapper;

        /// <summary>
        /// Stores the currently selected web service endpoint in the view model
        /// </summary>
        private EndpointType _webServiceEndpoint;

        /// <inheritdoc/>
        public new EndpointType WebServiceEndpoint
        {
            get
            {
                return _webServiceEndpoint;
            }
            set
            {
                SetProperty(ref _webServiceEndpoint, value);
            }
        }

        /// <summary>
        /// Creates a new LoginDialogViewModel with selectable endpoints
        /// </summary>
        /// <param name="authenticationManager">The AuthenticationManager to use</param>
        /// <param name="webServiceEndpointsWrapper">The user interface to switch between endpoints will use this object to store the selected endpoint</param>
        /// <param name="fileSystemProvider">The FileSystem Provider to use</param>
        public EndpointLoginDialogViewModel(IAuthenticationManager authenticationManager, WebServiceEndpointsWrapper webServiceEndpointsWrapper, IFileSystemProvider fileSystemProvider, string authenticationTarget = null) : base(authenticationManager, fileSystemProvider, authenticationTarget)
        {
            _webServiceEndpointsWrapper = webServiceEndpointsWrapper;
            // The selection starts at the endpoint saved by the last login attempt, or at Default
            // when nothing can be read.
            WebServiceEndpoint = _webServiceEndpointsWrapper.LastUsedEndpoint;
            // FindResource throws if "HintTextBlock" is missing from the application resources, so
            // the view model can only be built after those resources are loaded.
            HintText = Application.Current.FindResource("HintTextBlock");
        }

        /// <inheritdoc/>
        public override Task<bool> Authenticate_Async(CancellationToken cancellationToken = default)
        {
            // Store the current dialog state when the user tries to login
            _webServiceEndpointsWrapper.SetCurrentEndpointType(WebServiceEndpoint);

            // The endpoint is saved before authenticating, so a failed or cancelled login still
            // remembers the selection.
            return base.Authenticate_Async(cancellationToken);
        }
    }
}
