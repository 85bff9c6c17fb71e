/*
 * Reports which requested asset ids have a file available through the asset file provider, without
 * opening or reading those files. LoadPackages drops duplicate ids and checks for cancellation
 * before each id. It then puts each id into a loaded list or a missing list, depending on whether
 * the provider can resolve a file path for it. Both lists are returned together as an
 * AssetLoadingResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Eltador.Assets
{
    /// <summary>
    ///     Asset package loader, loads packages from local file system.
    /// </summary>
    public class FileSystemAssetPackageLoader : IAssetPackageLoader
    {
        private readonly IAssetFileProvider _assetFileProvider;

        #region .ctors

        /// <inheritdoc cref="FileSystemAssetPackageLoader"/>
        public FileSystemAssetPackageLoader(FileSystemAssetFileProvider assetFileProvider)
        {
            _assetFileProvider = assetFileProvider;
        }

        /// <inheritdoc cref="FileSystemAssetPackageLoader"/>
        protected FileSystemAssetPackageLoader(IAssetFileProvider assetFileProvider)
        {
            _assetFileProvider = assetFileProvider;
        }

        #endregion

        /// <inheritdoc cref="IAssetPackageLoader.LoadPackages"/>
        public AssetLoadingResult LoadPackages(ICollection<Guid> assetIds,
            CancellationToken cancellationToken = default)
        {
            List<Guid> packagesLoaded = new List<Guid>();
            List<Guid> missingIds = new List<Guid>();

            // Distinct means an input of {A, A, B} checks A once, so A appears only once in the
            // result.
            foreach (Guid assetId in assetIds.Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The resolved path is thrown away; only whether a path exists decides which list
                // the id goes to.
                if (_assetFileProvider.TryGetFilePath(assetId, out string _))
                {
                    packagesLoaded.Add(assetId);
                }
                else
                {
                    missingIds.Add(assetId);
                }
            }

            return new AssetLoadingResult(packagesLoaded, missingIds);
        }
    }
}
