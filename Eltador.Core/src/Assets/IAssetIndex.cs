using Eltador.FileFormats.AssetFormat;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Assets
{
	/// <summary>
	/// Defines an interface for querying the asset index for asset details.
	/// </summary>
	public interface IAssetIndex
	{
		/// <summary>
		/// Gets whether the index currently needs a refresh <see cref="ForceRefresh"/> to reflect correct contents of the underlying directory.
		/// </summary>
		bool NeedsRefresh { get; }

		/// <summary>
		/// Gets the backing folder of this index.
		/// </summary>
		string SourceDirectory { get; }

		/// <summary>
		/// Gets whether this index is currently allowed to access the <see cref="SourceDirectory"/> (settings are all defined, the assets folder is correct).
		/// </summary>
		bool IsActive { get; }

		/// <summary>
		/// An event containing the identifiers of the assets changed (i.e. their lastModified-date has changed). Therefore, all definitions would need to be reloaded.
		/// </summary>
		event EventHandler AssetsChanged;

		/// <summary>
		/// An event containing information about asset changes that are the result of updates, additions or deletions.
		/// </summary>
		event EventHandler<AssetChangedEventArgs> AssetChanged;

		/// <summary>
		/// Loads all <see cref="AssetDefinitionHead"/> found in the index asynchronously.
		/// 
		/// This method is explicitly asynchronous as the internal implementation might need to load and deserialize lots of asset definition heads into a queryable list.
		/// </summary>
		Task<IQueryable<System.Collections.Generic.KeyValuePair<Guid, AssetDefinitionHead>>> GetQueryableDefinitionHeadsAsync();

		/// <summary>
		/// Retrieves the full path of the asset definition for an asset identifier.
		/// </summary>
		Task<string> GetAssetDefinitionPathAsync(Guid identifier);

		/// <summary>
		/// Retrieves the full path of the data directory for an asset identifier.
		/// </summary>
		Task<string> GetAssetDataPathAsync(Guid identifier);

		/// <summary>
		/// Invalidates the caching mechanics of this index and forces its parent objects to reload all asset definitions.
		/// 
		/// This should only be used if the user explicitly demands a refresh and is an expensive operation to call, because it might result in the whole asset database being reloaded (given that its not empty).
		/// </summary>
		void ForceRefresh();

		/// <summary>
		/// Starts to track changes in the underlying file structure that are to be communicated by <see cref="AssetsChanged"/>.
		/// </summary>
		void StartTrackingChanges();

		/// <summary>
		/// Stops to track changes in the underlying file structure which causes that <see cref="AssetsChanged"/> not to be fired upon a relevant change anymore.
		/// </summary>
		void StopTrackingChanges();
	}
}
