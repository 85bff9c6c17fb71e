using System;
using System.ComponentModel;

namespace Eltador.Assets
{
	/// <summary>
	/// Lets a consumer know the current state of the asset library source configuration.
	/// </summary>
	public interface IAssetLibrarySourceState : INotifyPropertyChanged
	{
		/// <summary>
		/// Returns whether the user can change the asset library source directory (remote / local).
		/// </summary>
		bool CanChangeAssetLibrarySourceConfiguration { get; }

		/// <summary>
		/// Returns whether the legacy offline assets are used.
		/// </summary>
		bool UseLegacyOfflineAssets { get; }

		/// <summary>
		/// Occurs when the asset library source configuration changed.
		/// </summary>
		event EventHandler<AssetSourceEventArgs> LibrarySourceConfigurationChanged;
	}
}
