/*
 * Keeps panoramas stored as local files in step with their uploaded copies. Remote work goes to
 * the account provider when the user is authenticated and to the online provider otherwise. Local
 * saves and deletes go through the local provider and then raise PanoramaRead or PanoramaDeleted.
 * A map from account panorama GUID to local filename is rebuilt by LoadAllAsync and updated by
 * Delete, DeleteFromCloudAsync, UploadAsync and ReplaceAsync. ReplaceAsync reads that map to find
 * the file that previously held an account entry. The login state is read again on each call, so a
 * login change between calls switches the remote provider used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Panorama;

public class PanoramaProvider : IPanoramaProvider
{
   #region Fields

   private readonly ILogger _logger;
   private readonly IAuthenticationManager _authenticationManager;
   private readonly ILocalPanoramaProvider _localPanoramaProvider;
   private readonly IAccountPanoramaProvider _accountPanoramaProvider;
   private readonly IFileSystemProvider _fileSystemProvider;
   private readonly IOnlinePanoramaProvider _onlinePanoramaProvider;

   /// <summary>
   /// This is replaced as a whole by LoadAllAsync; the other methods edit single entries.
   /// </summary>
   private Dictionary<Guid, string> _accountIdToLocalFilename;

   #endregion

   #region Constructor

   public PanoramaProvider(ILogger logger, IAuthenticationManager authenticationManager, ILocalPanoramaProvider localPanoramaProvider, IAccountPanoramaProvider accountPanoramaProvider, IFileSystemProvider fileSystemProvider,
                           IOnlinePanoramaProvider onlinePanoramaProvider)
   {
      _logger = logger;
      _authenticationManager = authenticationManager;
      _localPanoramaProvider = localPanoramaProvider;
      _accountPanoramaProvider = accountPanoramaProvider;
      _fileSystemProvider = fileSystemProvider;
      _onlinePanoramaProvider = onlinePanoramaProvider;
      _accountIdToLocalFilename = new Dictionary<Guid, string>();
   }

   #endregion

   #region Implementation of IPanoramaProvider

   public void Add(PanoramaData panorama)
   {
      // PanoramaRead is raised only when the local provider returns a filename.
      if (_localPanoramaProvider.Add(panorama) is { } targetFile)
      {
         PanoramaReadIntern?.Invoke(this, new PanoramaReadEventArgs(targetFile, panorama));
      }
   }

   public void Save(string file, PanoramaData panorama)
   {
      _localPanoramaProvider.Save(file, panorama);
      PanoramaReadIntern?.Invoke(this, new PanoramaReadEventArgs(file, panorama));
   }

   public void Delete(string file)
   {
      _localPanoramaProvider.Delete(file);
      // This removes the first entry mapped to this file. If there is none, FirstOrDefault yields
      // a default pair whose key is Guid.Empty, and removing a key that is absent does nothing.
      _accountIdToLocalFilename.Remove(_accountIdToLocalFilename.FirstOrDefault(kvp => kvp.Value == file).Key);
      PanoramaDeleted?.Invoke(this, new PanoramaDeletedEventArgs(file));
   }

   public async Task DeleteFromCloudAsync(string file, PanoramaData panorama)
   {
      if (IsLoggedIn())
      {
         // The GUID is read before the remote delete, so the map entry removed is the one the
         // panorama had when the call began.
         var panoramaGuid = panorama.AccountPanoramaGuid;
         await _accountPanoramaProvider.DeleteAsync(panorama);
         _accountIdToLocalFilename.Remove(panoramaGuid);
      }
      else
      {
         await _onlinePanoramaProvider.DeleteAsync(panorama);
      }

      // If the file still exists, its image and thumbnail bytes are copied onto the passed
      // panorama, which is then saved and announced through PanoramaRead. If the file is gone,
      // PanoramaDeleted is raised instead.
      if (_localPanoramaProvider.PanoramaExists(file))
      {
         var loadedPanoramaData = await _localPanoramaProvider.ReadPanoramaAsync(file);
         panorama.ThumbnailContent = loadedPanoramaData.ThumbnailContent;
         panorama.ImageContent = loadedPanoramaData.ImageContent;
         Save(file, panorama);
      }
      else
      {
         PanoramaDeleted?.Invoke(this, new PanoramaDeletedEventArgs(file));
      }
   }

   /// <summary>
   /// Reports in stages through onPanoramaLoad. The first report is one Clean call with the
   /// metadata of every readable file. When logged in, thumbnails are then downloaded for entries
   /// the remote adjustment added. Finally, each entry still lacking a thumbnail is read and
   /// reported one at a time. Files that cannot be read are logged and skipped.
   /// </summary>
   public async Task LoadAllAsync(Action<PanoramaReadEventArgs> onPanoramaLoad)
   {
      var panoramaFiles = _localPanoramaProvider.GetPanoramaFiles();
      var panoramas = new Dictionary<string, PanoramaData>();

      foreach (var panoramaFile in panoramaFiles)
      {
         try
         {
            var panoramaData = await _localPanoramaProvider.ReadPanoramaMetaDataAsync(panoramaFile);
            panoramas.Add(panoramaFile, panoramaData);
         }
         catch (Exception exception)
         {
            _logger.LogException(exception, "Could not open panorama file");
         }
      }

      try
      {
         // ToDictionary throws if two files share an account GUID; the catch then leaves an empty
         // map instead of failing the load.
         _accountIdToLocalFilename = panoramas.Where(kvp => kvp.Value.AccountPanoramaGuid != default).ToDictionary(kvp => kvp.Value.AccountPanoramaGuid, kvp => kvp.Key);
      }
      catch (Exception exception)
      {
         _logger.LogException(exception, "Could not cache account panorama IDs.");
         _accountIdToLocalFilename = new Dictionary<Guid, string>();
      }

      try
      {
         if (IsLoggedIn())
         {
            // The dictionary is adjusted in place. Before this call it holds only local-file keys,
            // so any key outside panoramaFiles afterwards came from here.
            await _accountPanoramaProvider.AdjustForUploadedPanoramasAsync(panoramas);
         }
         else
         {
            await _onlinePanoramaProvider.AdjustForUploadedPanoramasAsync(panoramas);
         }
      }
      catch (Exception exception)
      {
         // A remote failure is logged, and loading continues with the local data alone.
         _logger.LogException(exception, $"Could not download remote panorama data. {nameof(IsLoggedIn)}: {IsLoggedIn()}");
      }

      onPanoramaLoad(new PanoramaReadEventArgs(panoramas));

      if (IsLoggedIn())
      {
         // This selects the entries that the remote adjustment added, which have no local file
         // behind them.
         var panoramasToLoad = panoramas.Where(x => !panoramaFiles.Contains(x.Key)).ToDictionary(x => x.Key, y => y.Value);

         await _accountPanoramaProvider.DownloadThumbnailsAsync(panoramasToLoad, onPanoramaLoad);
      }

      //not yet uploaded panoramas
      foreach (var panorama in panoramas)
      {
         if (panorama.Value.ThumbnailContent == null)
         {
            try
            {
               // Each thumbnail is reported separately as it loads. A failure is logged, and the
               // loop continues with the next panorama.
               panorama.Value.ThumbnailContent = await _localPanoramaProvider.ReadPanoramaThumbnailAsync(panorama.Key);
               onPanoramaLoad(new PanoramaReadEventArgs(panorama.Key, panorama.Value));
            }
            catch (Exception exception)
            {
               _logger.LogException(exception, "Could not load panorama thumbnail");
            }
         }
      }
   }

   private event EventHandler<PanoramaReadEventArgs> PanoramaReadIntern;

   /// <summary>
   /// The public event forwards subscriptions to the private field, which this class raises itself.
   /// </summary>
   public event EventHandler<PanoramaReadEventArgs> PanoramaRead
   {
      add => PanoramaReadIntern += value;
      remove => PanoramaReadIntern -= value;
   }

   public event EventHandler<PanoramaDeletedEventArgs> PanoramaDeleted;

   public bool IsUploaded(PanoramaData panorama)
   {
      // When logged in, a set account GUID counts as uploaded; otherwise a non-null view link
      // does.
      return IsLoggedIn() ?
                panorama.AccountPanoramaGuid != default :
                panorama.ViewLink != null;
   }

   public bool IsUploadedWithTrial(PanoramaData panorama)
   {
      return IsLoggedIn() ?
                panorama.AccountPanoramaUploadedWithTrial :
                panorama.UploadedWithTrial;
   }

   /// <summary>
   /// Returns false for an empty target path or a write or encode failure. Fetching the image bytes
   /// happens outside the try block, so failures there propagate to the caller.
   /// </summary>
   public async Task<bool> TrySaveImageToFileAsync(PanoramaData panorama, string saveFile, string panoramaFile)
   {
      if (string.IsNullOrEmpty(saveFile))
      {
         return false;
      }

      byte[] buffer;
      if (IsLoggedIn() && IsUploaded(panorama))
      {
         buffer = await _accountPanoramaProvider.GetPanoramaImageAsync(panorama.AccountPanoramaGuid);
      }
      else
      {
         buffer = await _localPanoramaProvider.ReadPanoramaImageAsync(panoramaFile);
      }

      try
      {
         var extension = Path.GetExtension(saveFile);
         // A .png target, in any letter case, gets the fetched bytes written unchanged. Other
         // extensions are decoded and re-encoded by BitmapTools with the 360-degree panorama
         // metadata requirement.
         if (string.Equals(extension, ".png", StringComparison.InvariantCultureIgnoreCase))
         {
            await _fileSystemProvider.WriteAllBytesAsync(saveFile, buffer);
         }
         else
         {
            //Extension is different -> Use a different codec to save the file
            var bitmap = BitmapTools.Load(buffer);
            // The stream is disposed when the else block ends, after the encoder has written to
            // it.
            using var stream = _fileSystemProvider.OpenWrite(saveFile);
            var requirement = ImageMetadataRequirement.Panorama360Degree;
            BitmapTools.SaveAccordingToExtension(bitmap, extension, requirement, stream);
         }
      }
      catch (Exception exception)
      {
         _logger.LogException(exception, "Save Panorama image failed.");
         return false;
      }

      return true;
   }

   public string GetViewLink(PanoramaData panorama)
   {
      return IsLoggedIn() ?
                panorama.AccountViewLink :
                panorama.ViewLink;
   }

   public async Task UploadAsync(string file, IProgress<double> progress)
   {
      var loadedData = await _localPanoramaProvider.ReadPanoramaAsync(file);
      try
      {
         // Byte counts are turned into a fraction; for example, 512 of 2048 bytes reports 0.25. A
         // null progress passes null on to the providers.
         var progressIntern = progress == null ? null : new Progress<ByteCountProgress>(p => progress.Report((double)p.CompletedLength / p.TotalLength));
         if (IsLoggedIn())
         {
            await _accountPanoramaProvider.UploadAsync(loadedData, progressIntern);

            // The GUID is read from loadedData after the upload completes and mapped to this file.
            _accountIdToLocalFilename[loadedData.AccountPanoramaGuid] = file;
         }
         else
         {
            await _onlinePanoramaProvider.UploadAsync(loadedData, progressIntern);
         }

         // Saving writes the data back locally and raises PanoramaRead. Only HttpRequestException
         // is caught, and the read before the try block can still throw.
         Save(file, loadedData);

      }
      catch (HttpRequestException ex)
      {
         _logger.LogException(ex, "Panorama upload failed.");
      }
   }

   #endregion

   #region Private methods

   private bool IsLoggedIn()
   {
      return _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED;
   }

   #endregion

   /// <summary>
   /// Requires a logged-in user and a non-default target GUID. It uploads the source file's data
   /// over the target account entry, then stamps the source with that GUID and saves it. Saving
   /// directly through the local provider raises no PanoramaRead event.
   /// </summary>
   public async Task ReplaceAsync(string sourceFilename, Guid targetAccountGuid, IProgress<ByteCountProgress> progress)
   {
      if (!IsLoggedIn())
      {
         throw new InvalidOperationException($"Panoramas can only be replaced when the user is logged into an Eltador account.");
      }

      if (targetAccountGuid == default)
      {
         throw new ArgumentException("Target panorama not uploaded to a user account.", nameof(targetAccountGuid));
      }

      var sourceData = await _localPanoramaProvider.ReadPanoramaAsync(sourceFilename);
      await _accountPanoramaProvider.ReplaceAsync(sourceData, progress, targetAccountGuid);
      sourceData.AccountPanoramaGuid = targetAccountGuid;
      _localPanoramaProvider.Save(sourceFilename, sourceData);

      // also update old local target file (if exists)
      if (_accountIdToLocalFilename.TryGetValue(targetAccountGuid, out var targetFilename))
      {
         try
         {
            var targetData = await _localPanoramaProvider.ReadPanoramaAsync(targetFilename);
            targetData.AccountPanoramaGuid = default;
            _localPanoramaProvider.Save(targetFilename, targetData);
         }
         catch (FileNotFoundException)
         {
            // target was deleted -> delete entry
            Delete(targetFilename);
         }
      }

      // The map now points the target GUID at the source file, overwriting any earlier entry.
      _accountIdToLocalFilename[targetAccountGuid] = sourceFilename;
   }
}
