/*
 * Pairs an asset project with a destination path and holds the lock it is given for that path
 * while the import lasts.
 */
using Eltador.FileFormats;
using System;

namespace Eltador.CustomAssetEditor {

	public sealed class AssetImport : IDisposable {

		public AssetProject AssetProject { get; }

		public string DestinationPath { get; }

		private readonly IDisposable _lock;

		public AssetImport(AssetProject project, string destinationPath, IDisposable destinationPathLock) {
			AssetProject = project;
			DestinationPath = destinationPath;
			_lock = destinationPathLock;
		}

		/// <summary>
		/// Disposing releases the path lock and does nothing else.
		/// </summary>
		public void Dispose() => _lock.Dispose();

	}

}
