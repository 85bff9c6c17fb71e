using Eltador.Collaboration;
using Eltador.Threading;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// Provides access to collaboration image data.
    /// Takes care of putting all provided images on the image cache.
    /// </summary>
    public interface ICollaborationImageProvider
    {
        /// <summary>
        /// Gets the associated issues provider.
        /// </summary>
        ICollaborationIssuesProvider IssuesProvider { get; }

        /// <summary>
        /// Loads a BitmapSource from a collaboration resource.
        /// </summary>
        /// <param name="data">The collaboration resource.</param>
        /// <returns>GUID for loaded image.</returns>
        Guid CreateImage(CollaborationResourceData data);

        /// <summary>
        /// Gets a thumbnail of the given image.
        /// </summary>
        /// <param name="guid">GUID of the image to get a thumbnail for.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The thumbnail.</returns>
        Task<BitmapSource> GetThumbnailAsync(Guid guid, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets an image.
        /// </summary>
        /// <param name="guid">GUID of the image to get.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The image.</returns>
        Task<BitmapSource> GetImageAsync(Guid guid, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Factory for <see cref="ICollaborationImageProvider"/>.
    /// </summary>
    public interface ICollaborationImageProviderFactory
    {
        /// <summary>
        /// Creates the provider for the provided <see cref="ICollaborationIssuesProvider" />.
        /// </summary>
        /// <param name="provider">The associated <see cref="ICollaborationIssuesProvider" />.</param>
        /// <returns>The built <see cref="ICollaborationImageProvider" />.</returns>
        ICollaborationImageProvider CreateFor(ICollaborationIssuesProvider provider);
    }
}
