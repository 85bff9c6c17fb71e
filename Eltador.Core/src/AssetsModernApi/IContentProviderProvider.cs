using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Defines an interface for storing generic content provider identities and their associated first edition icon. 
	/// </summary>
	public interface IContentProviderProvider
	{
		/// <summary>
		/// Caches a file for each content provider identified by its content provider id to provide a quick way to retrieve the content provider icon without splitting deployment link storage.
		/// </summary>
		Task<Guid[]> CacheContentProviderIconUrisAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the icon uri associated with the content provider for the given provider id.
		/// </summary>
		Uri GetProviderIconUri(Guid providerId);
	}
}
