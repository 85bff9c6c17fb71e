/*
 * Collects a user's feedback form, gathers machine, license and version details, and uploads them
 * together with a zip of log files and settings through the feedback client. The view binds to the
 * form properties, and InitializeWithDefaultTexts fills in the title, the sender fields and the
 * log-file option. SendFeedbackAsync builds the FeedbackData on a separate STA thread and saves
 * the sender's name and email back to project settings. It then uploads the metadata first and the
 * single zip archive second, finishing the request last. Any failure is logged and rethrown to the
 * caller.
 */
using Eltador.ComputerStats;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.Localization;
using Eltador.UserAccounts;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LogFileData = Eltador.Logging.Collection.LogFileData;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Holds the feedback form state; every bindable property goes through SetProperty of the base
    /// class, and the injected services are only read, never replaced, after construction.
    /// </summary>
    public class FeedbackViewModel : ObservableObject
    {
        private readonly IProjectSettings _projectSettings;
        private readonly IEltadorLicense _license;
        private readonly ComputerStatsInquirer _computerStatsInquirer;
        public IProductVersionReader ProductVersionReader { get; }
        public IRendererVersionReader RendererVersionReader { get; }
        public IHostVersionReader HostVersionReader { get; }
        /// <summary>
        /// Decides the ordering, pruning and per-file action (plain, zipped or not sent) for the
        /// collected log files.
        /// </summary>
        private readonly SmartLogFileFilter _logFileFilter;
        private readonly IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Each collector contributes its own log files; their lists are merged into one before
        /// filtering.
        /// </summary>
        private readonly ILogFileCollector[] _logFileCollectors;
        private readonly ILogger _logger;
        private readonly IFeedbackClient _feedbackClient;
        private readonly FeedbackSettingsDataProvider _feedbackSettingsDataProvider;
        private readonly IAboutDataProvider _aboutDataProvider;
        private readonly IFingerprintProvider _fingerprintProvider;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly IChaosAuthenticationManager _authenticationManager;
        /// <summary>
        /// Starts at 0 and is sent as its decimal string in the feedback data.
        /// </summary>
        private int _rendererErrorCode;
        private string _title;
        private string _message;
        private string _subject;
        private string _name;
        private string _infoText;
        private string _mailAddress;
        private bool _includeLogFiles;
        private bool _includeWindowsEventLogs;

        public FeedbackViewModel(
            IProjectSettings projectSettings,
            IEltadorLicense license,
            ILogger logger,
            ComputerStatsInquirer computerStatsInquirer,
            IProductVersionReader productVersionReader,
            IRendererVersionReader rendererVersionReader,
            IHostVersionReader hostVersionReader,
            ILogFileCollector[] logFileCollectors,
            SmartLogFileFilter logFileFilter,
            IFileSystemProvider fileSystemProvider,
            IFeedbackClient feedbackClient,
            FeedbackSettingsDataProvider feedbackSettingsDataProvider,
            IAboutDataProvider aboutDataProvider,
            IFingerprintProvider fingerprintProvider,
            ILanguagesProvider languagesProvider,
            IChaosAuthenticationManager authenticationManager)
        {
            _projectSettings = projectSettings;
            _license = license;
            _computerStatsInquirer = computerStatsInquirer;
            ProductVersionReader = productVersionReader;
            RendererVersionReader = rendererVersionReader;
            HostVersionReader = hostVersionReader;
            _logFileFilter = logFileFilter;
            _fileSystemProvider = fileSystemProvider;
            _logFileCollectors = logFileCollectors;
            _logger = logger;
            _feedbackClient = feedbackClient;
            _feedbackSettingsDataProvider = feedbackSettingsDataProvider;
            _aboutDataProvider = aboutDataProvider;
            _fingerprintProvider = fingerprintProvider;
            _languagesProvider = languagesProvider;
            _authenticationManager = authenticationManager;
        }

        public string GetDefaultName()
        {
            return _projectSettings.FeedbackName;
        }

        /// <summary>
        /// Chooses the address in order: the saved feedback email, then the license email, then an
        /// empty string; an exception from either source also yields an empty string.
        /// </summary>
        public string DetermineDefaultEmailAddress()
        {
            try
            {
                string settingsEmail = _projectSettings.FeedbackEmail;
                if (!string.IsNullOrEmpty(settingsEmail))
                {
                    return settingsEmail;
                }
                string licenseEmail = _license.GetEmailAddress();
                if (!string.IsNullOrEmpty(licenseEmail))
                {
                    return licenseEmail;
                }
                return string.Empty;
            }
            catch (Exception)
            {
                // ignored
            }

            return string.Empty;
        }


        /// <summary>
        /// Set by the caller before sending, so the feedback data can carry a renderer error code.
        /// </summary>
        public int RendererErrorCode
        {
            get { return _rendererErrorCode; }
            set { SetProperty(ref _rendererErrorCode, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public string Subject
        {
            get { return _subject; }
            set { SetProperty(ref _subject, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string InfoText
        {
            get { return _infoText; }
            set { SetProperty(ref _infoText, value); }
        }

        public string MailAddress
        {
            get { return _mailAddress; }
            set { SetProperty(ref _mailAddress, value); }
        }

        public bool IncludeLogFiles
        {
            get { return _includeLogFiles; }
            set { SetProperty(ref _includeLogFiles, value); }
        }

        public bool IncludeWindowsEventLogs
        {
            get { return _includeWindowsEventLogs; }
            set { SetProperty(ref _includeWindowsEventLogs, value); }
        }

        /// <summary>
        /// Leaves Subject, Message and IncludeWindowsEventLogs untouched, so the event-log option
        /// stays whatever it was (false on a new instance).
        /// </summary>
        public void InitializeWithDefaultTexts()
        {
            Title = Eltador.Localization.Feedback.Feedback_Title;
            Name = GetDefaultName();
            MailAddress = DetermineDefaultEmailAddress();
            // Log files are sent by default; the user has to opt out.
            IncludeLogFiles = true;
        }


        public async Task SendFeedbackAsync()
        {
            try
            {
                // Bridges the result of the worker thread back to this async method, so the caller
                // can await it without blocking.
                TaskCompletionSource<FeedbackData> tcs = new TaskCompletionSource<FeedbackData>();

                Thread thread = new Thread(() =>
                {
                    // Implements recommendation of BeginComputerInfoAnonymous() method documentation 
                    // Avoids the error "PresentationFramework.dll error - 'An error occurred in an external library while sending your feedback'"
                    try
                    {
                        tcs.SetResult(GetFeedbackData());
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                });
                // Must be set before Start, since the apartment state cannot be changed once the
                // thread is running.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // GetFeedbackData reads Name, MailAddress, Subject and Message on the worker
                // thread, so these values are taken as they stand at this moment.
                FeedbackData feedbackData = await tcs.Task;

                // Saved before the upload, so the next InitializeWithDefaultTexts prefills these
                // values even if sending fails below.
                _projectSettings.FeedbackName = feedbackData.CustomerName;
                _projectSettings.FeedbackEmail = feedbackData.CustomerEmail;
                _projectSettings.Save();

                _logger.LogDebug("Start sending feedback...");
                await SendDataAsync(IncludeLogFiles, IncludeWindowsEventLogs, feedbackData);
            }
            catch (Exception e)
            {
                // Rethrown after logging so the calling view can report the failure to the user.
                _logger.LogException(e, "Exception while sending feedback", LogLevel.Error);
                throw;
            }
        }

        private async Task SendDataAsync(bool includeLogFiles, bool includeWindowsEventLogs, FeedbackData feedbackData)
        {
            // The metadata upload opens the request that the file upload and the finish call below
            // refer to, so it has to come first.
            OngoingFeedbackRequest request = await _feedbackClient.UploadMetaDataAsync(feedbackData);
            await PostFilesAsync(request, includeLogFiles, includeWindowsEventLogs);
        }

        /// <summary>
        /// Builds one zip in memory holding plain log files by file name, an inner
        /// "more_log_files.zip" for zipped ones, the "active settings" entry and a "log files.txt"
        /// listing, then uploads it and finishes the request.
        /// </summary>
        private async Task PostFilesAsync(OngoingFeedbackRequest ongoingFeedbackRequest, bool includeLogFiles, bool includeWindowsEventLogs)
        {
            using (MemoryStream zipMemory = new MemoryStream())
            {
                // leaveOpen is true because the archive writes its directory only when disposed;
                // the stream must still be usable after that so the complete zip can be uploaded.
                using (ZipArchive archive = new ZipArchive(zipMemory, ZipArchiveMode.Create, true))
                {
                    // Files are collected even when log files are not included, so the listing
                    // below can still describe them.
                    List<LogFileData> logFiles = _logFileCollectors.SelectMany(x => x.GetAvailableLogFiles()).ToList();

                    // The listing and the action lookup below both work on the list as it stands
                    // after this call.
                    _logFileFilter.SortByDateAndRemoveTooOld(logFiles);

                    // first: check which log files will be put into the `active log files` directory
                    // we also add log files to this directory when we could not determine the log file time

                    Dictionary<LogFileData, LogFileAction> logFileActions = null;

                    if (includeLogFiles)
                    {
                        // Only when log files are included are actions computed; otherwise
                        // logFileActions stays null and no log content goes into the archive.
                        logFileActions = _logFileFilter.DetermineLogFileActions(logFiles, includeWindowsEventLogs);
                        await AddPlainAndZippedFilesAsync(logFileActions, archive);
                    }

                    // second: add the plain settings file

                    if (_feedbackSettingsDataProvider.TryGetSerializedFeedbackSettingsData(out string settingsData))
                    {
                        // GetBytes writes the settings text as UTF-8 without a byte order mark.
                        using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(settingsData)))
                        using (Stream stream = archive.CreateEntry("active settings").Open())
                        {
                            memoryStream.CopyTo(stream);
                        }
                    }

                    if (logFiles.Count > 0)
                    {
                        // save all info on log files. This can be helpful for finding the right log file even when
                        // parsing fails for some reason.
                        using (MemoryStream memoryStream = new MemoryStream())
                        using (StreamWriter streamWriter = new StreamWriter(memoryStream))
                        {
                            foreach (LogFileData logFileData in logFiles)
                            {
                                // With no action table (log files not included) every entry is
                                // marked as not sent.
                                LogFileAction logFileAction = logFileActions?[logFileData] ?? LogFileAction.DontSend;
                                string actionPrefix;
                                switch (logFileAction)
                                {
                                    case LogFileAction.SendZipped:
                                        actionPrefix = "Z";
                                        break;

                                    case LogFileAction.SendPlain:
                                        actionPrefix = "*";
                                        break;

                                    default:
                                        actionPrefix = " ";
                                        break;
                                }

                                // For a zipped file of 1234 bytes the line reads like "[Z] <sort
                                // time> - App: Description [C:\Logs\App\trace.log (1234 bytes)]";
                                // "*" marks plain files and a space marks files not sent.
                                streamWriter.WriteLine(
                                    $"[{actionPrefix}] {logFileData.SortTime} - {logFileData.Application}: {logFileData.Description} [{logFileData.FullPath} ({logFileData.FileSize} bytes)]");
                            }

                            // The writer buffers its output, so without the flush the entry could
                            // be empty or cut short, and without rewinding CopyTo would copy
                            // nothing from the end of the stream.
                            streamWriter.Flush();
                            memoryStream.Position = 0;

                            using (Stream stream = archive.CreateEntry("log files.txt").Open())
                            {
                                memoryStream.CopyTo(stream);
                            }
                        }
                    }
                }
                zipMemory.Position = 0;

                // ToArray copies the whole buffer whatever the current position, and it is taken
                // after the archive was disposed, so the zip is complete.
                await _feedbackClient.UploadFileAsync(ongoingFeedbackRequest, zipMemory.ToArray());
            }
            // Runs only after the file upload succeeded; an exception above skips it and goes up
            // to SendFeedbackAsync.
            await _feedbackClient.FinishUploadAsync(ongoingFeedbackRequest);

            _logger.LogDebug("... finished sending files");
        }

        /// <summary>
        /// Plain files go straight into the main archive, zipped files into a nested in-memory zip
        /// that is added only if it received at least one file; files marked for neither are
        /// skipped, and the result is true on every path.
        /// </summary>
        private async Task<bool> AddPlainAndZippedFilesAsync(Dictionary<LogFileData, LogFileAction> logFileActions, ZipArchive mainArchive)
        {
            using (MemoryStream zipMemory = new MemoryStream())
            {
                bool hasZipped = false;

                using (ZipArchive archive = new ZipArchive(zipMemory, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<LogFileData, LogFileAction> logFileAction in logFileActions)
                    {
                        LogFileData logFileData = logFileAction.Key;

                        if (logFileAction.Value == LogFileAction.SendPlain)
                        {
                            // A read failure here is logged inside AddFileAtPathAsync and the file
                            // is skipped, so sending goes on.
                            await AddFileAtPathAsync(logFileData.FullPath, mainArchive);
                        }
                        else if (logFileAction.Value == LogFileAction.SendZipped)
                        {
                            // Entries use the parent folder plus file name, e.g. "App\trace.log",
                            // so files of the same name from different folders stay apart; an
                            // exception opening the source is not caught and aborts the whole
                            // send.
                            using (Stream stream = archive.CreateEntry(ToRelativePath(logFileData.FullPath)).Open())
                            using (Stream openRead = _fileSystemProvider.OpenRead(logFileData.FullPath))
                            {
                                openRead.CopyTo(stream);

                                hasZipped = true;
                            }
                        }
                    }
                }

                // An empty nested zip is not added to the main archive.
                if (hasZipped)
                {
                    zipMemory.Position = 0;
                    using (Stream stream = mainArchive.CreateEntry("more_log_files.zip").Open())
                    {
                        zipMemory.CopyTo(stream);
                    }
                }
            }

            return true;
        }

        private async Task<bool> AddFileAtPathAsync(string path, ZipArchive archive)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process or logger still
                // holds it open for writing.
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] fileAsByteArray = await fileStream.ReadToEndAsync();
                    // The entry is named by the bare file name, so the plain file sits at the root
                    // of the main archive.
                    ZipArchiveEntry readmeEntry = archive.CreateEntry(Path.GetFileName(path));
                    using (Stream stream = readmeEntry.Open())
                    {
                        await stream.WriteAsync(fileAsByteArray, 0, fileAsByteArray.Length);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Returns false instead of throwing, so one unreadable plain log file does not
                // stop the rest of the upload.
                _logger.LogException(e, "Exception on UploadFiles()", LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs on the STA worker thread started by SendFeedbackAsync; null strings from the form
        /// and the version readers become empty strings.
        /// </summary>
        private FeedbackData GetFeedbackData()
        {
            MachineDesc machineInfo = _computerStatsInquirer.GetMachineInfo();
            byte[] fingerprint = _fingerprintProvider.GetFingerprint();
            // Except leaves out the selected license and also drops duplicate entries before the
            // ids are taken.
            string[] otherLicenseIds = _license.AllLicenses.Except(new[] { _license.SelectedLicense })
                .Select(x => x.LicenseId).ToArray();

            var feedbackData = new FeedbackData
            {
                EltadorVersion = ProductVersionReader.ReadVersion() ?? "",
                RendererVersion = RendererVersionReader.ReadVersion() ?? "",
                LicenseId = _license.SelectedLicense.LicenseId,

                CustomerName = Name ?? "",
                CustomerEmail = MailAddress ?? "",
                Subject = Subject ?? "",
                Message = Message ?? "",

                VersionBuildDate = _aboutDataProvider.BuildDate,

                DefaultGpu = Eltador.ComputerStats.OpenGL.DeviceInfo.GetDefaultDeviceInfo(),
                GpuInfo = _computerStatsInquirer.GetVideoProcessorInfo()
                    .Aggregate(string.Empty, (current, videoProcessorDesc) => current + videoProcessorDesc),
                CpuInfo = _computerStatsInquirer.GetCpuInfo()
                    .Aggregate(string.Empty, (current, cpuDesc) => current + cpuDesc),
                MemoryInfo = $"{machineInfo.TotalVisibleMemorySizeMb} MB",
                OsVersion = machineInfo.OsVersion,
                UserName = machineInfo.UserName,
                Machine = machineInfo.MachineName,

                // when sending the `host version` here, it is sometimes wrong. We've only ever seen it wrong
                // when using the FeedbackTool directly, but that's how we test our feedback all the time.
                // I found out that the HostFeedbackDataProvider needs the AssemblyResolver to be set in order to
                // determine the correct version number, and FeedbackTool doesn't do that - so that's why it's wrong.
                // to find out, I checked it in the default host (Sketchup), too, and there it worked. I think what
                // happens is that when we're in sketchup, the AssemblyResolver is already initialized, and the
                // FeedbackTool JIT compiles something there that initializes the AssemblyResolver for us so that
                // the FeedbackData provider can use it afterwards.

                ProgramVersion = HostVersionReader.ReadHostVersion() ?? "",

                LicenseInfo = _license.GetLicenseInfo(),
                LicenseFeatureSet = _license.FeatureSet().ToString(),
                LicenseError = _license.Error().ToString(),
                LicenseType = _license.Type().ToString(),

                MachineFingerprint = FormatByteArray(fingerprint),
                Language = _languagesProvider.ActiveLanguage.Name,
                LicenseKeyLocation = _license.SelectedLicense.LicenseKeyStorageLocation.ToString(),
                OtherLicenseIds = otherLicenseIds,
                AccountId = _authenticationManager.AccountId,
                RendererErrorCode = RendererErrorCode.ToString(),
                LicenseSeatCount =
                    $"{_license.SelectedLicense.LicenseStatus.UsedSeatsCount} / {_license.SelectedLicense.LicenseData.TotalSeatsCount}"
            };

            return feedbackData;
        }

        /// <summary>
        /// Base64 of the bytes 01 02 03 gives "AQID"; a null fingerprint is shown as "(null)".
        /// </summary>
        private static string FormatByteArray(byte[] bytes)
        {
            return bytes != null ? Convert.ToBase64String(bytes) : "(null)";
        }

        /// <summary>
        /// For "C:\Logs\App\trace.log" the directory is "C:\Logs\App", whose last part is "App", so
        /// the result is "App\trace.log"; for a file in a drive root the folder part is empty and
        /// only the file name remains.
        /// </summary>
        internal static string ToRelativePath(string fullname)
        {
            string directoryName = Path.GetDirectoryName(fullname);
            directoryName = Path.GetFileName(directoryName);
            string fileName = Path.GetFileName(fullname);
            // A null input gives null from both Path calls, so the input is returned unchanged.
            if (fileName == null || directoryName == null)
            {
                return fullname;
            }

            return Path.Combine(directoryName, fileName);
        }
    }
}
