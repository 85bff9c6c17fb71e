/*
 * Writes texture bytes into a per-process folder under a temporary directory and returns the file
 * path. When the same bytes are written again, it reuses the earlier path. Content is keyed in
 * memory by its SHA-256 digest, so reuse holds only within this instance. The folder is queued for
 * deletion at construction, and CleanPreviouslyLeftoverFiles removes folders left by processes
 * that are no longer running.
 */
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Eltador.Materials
{
	public class TextureCache : ITextureCache
	{
		private readonly IProcessProvider _processProvider;
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly ILogger _logger;
		private readonly string _cacheFolder;
		private readonly string _cacheFolderRoot;
		private readonly FilenameSanitizer _filenameSanitizer = new FilenameSanitizer();
		private readonly SHA256 _hasher = SHA256.Create();
		/// <summary>
		/// Keys are digests. The comparer compares array contents, because default byte[] equality
		/// is by reference and would never find a match.
		/// </summary>
		private readonly Dictionary<byte[], string> _textures = new Dictionary<byte[], string>(new ByteArrayComparer());

		private class ByteArrayComparer : EqualityComparer<byte[]>
		{
			public override bool Equals(byte[] x, byte[] y)
			{
				return StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
			}

			public override int GetHashCode(byte[] obj)
			{
				return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
			}
		}

		public TextureCache(ICompanyDirectoryProvider companyDirectoryProvider, Cad.ICadEnvironment cadEnvironment, IProcessProvider processProvider, IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger)
		{
			_processProvider = processProvider;
			_fileSystemProvider = fileSystemProvider;
			_logger = logger;

			var tempFolder = companyDirectoryProvider.GetCompanyDirectory(TempPath.GetTempPath());
			// Layout is <company temp dir>/<HostBrandName>Textures/<process id>. The process-id
			// folder name is what cleanup compares against running processes.
			_cacheFolderRoot = Path.Combine(tempFolder, cadEnvironment.HostBrandName + "Textures");
			_cacheFolder = Path.Combine(_cacheFolderRoot, _processProvider.GetCurrentProcess().Id.ToString());

			_fileSystemProvider.CreateDirectory(_cacheFolder);

			deletionQueue.AddDirectoryDeletion(_cacheFolder);
		}

		/// <summary>
		/// Deletes every subfolder of the root whose name is not the id of a running process. For
		/// example, with folders 1200 and 4388 and only process 4388 running, 1200 is removed. A
		/// failed deletion is logged and the loop moves on, while a failure listing folders or
		/// processes is logged and ends the cleanup.
		/// </summary>
		public void CleanPreviouslyLeftoverFiles()
		{
			try
			{
				var folderNames = new HashSet<string>(_fileSystemProvider.GetDirectories(_cacheFolderRoot).Select(Path.GetFileName));
				var currentProcessIds = _processProvider.GetProcesses().Select(p => p.Id.ToString());

				folderNames.ExceptWith(currentProcessIds);

				foreach (var folderName in folderNames)
				{
					var fullPath = Path.Combine(_cacheFolderRoot, folderName);
					try
					{
						_fileSystemProvider.DeleteDirectory(fullPath, true);
					}
					catch (Exception ex)
					{
						_logger.LogException(ex);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogException(ex);
			}
		}

		public string Write(byte[] content, string filenameSuggestion, string extension)
		{
			var hash = _hasher.ComputeHash(content);

			// Identical content returns the first path, even when the name suggestion or extension
			// differs.
			if (_textures.TryGetValue(hash, out var fileName))
			{
				return fileName;
			}

			var filePath = GetUniqueFilePath(filenameSuggestion, extension);
			_fileSystemProvider.WriteAllBytes(filePath, content);
			_textures[hash] = filePath;
			return filePath;
		}

		internal string GetUniqueFilePath(string nameSuggestion, string extension)
		{
			nameSuggestion = _filenameSanitizer.GetFilenameWithoutPathOrDefault(nameSuggestion);
			// The random part separates files whose suggestions reduce to the same name. Its
			// extension is replaced by the requested one.
			string fileName = nameSuggestion + "_" + Path.ChangeExtension(Path.GetRandomFileName(), extension);
			fileName = FilenameSanitizer.GetTruncatedFilename(_cacheFolder, fileName);
			string filePath = Path.Combine(_cacheFolder, fileName);

			if (!_fileSystemProvider.Exists(filePath))
			{
				return filePath;
			}

			// If the suggested path already exists, a GUID name with the extension is used
			// instead. It drops the suggestion, and its existence is not checked.
			var randomFilename = Guid.NewGuid().ToString("D");
			return Path.ChangeExtension(Path.Combine(_cacheFolder, randomFilename), extension);
		}
	}
}
