using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using Eltador.Endpoints;
using Eltador.EltadorSettings;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.Network;
using EltadorWebServices;
using Eltador.FileSystem;
using Eltador.Gui.Feedback;
using Eltador.License;
using Xunit;
using LogFileData = Eltador.Logging.Collection.LogFileData;
using LogFileCategory = Eltador.Logging.Collection.LogFileCategory;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// Feedback: which log files go with a report and how, and the crash report's form, built only when it is asked for.
/// </summary>
[Collection("Local web services")] // both point the process-wide local server variable at their own server
public class FeedbackTests
{
    [Fact]
    public void TheCrashReportIsBuiltOnDemandWithTheSendersDefaultsAndTheErrorReportTexts()
    {
        // Counts delegate runs, so the test can show the view model is built on demand and not
        // when the factory is made.
        var built = 0;
        var settings = Fake.Of<IProjectSettings>((m, a) => m.Name switch
        {
            "get_FeedbackName" => "Grace",
            "get_FeedbackEmail" => "grace@example.org",
            _ => null
        });
        var factory = new CriticalFeedbackWindowFactory(() =>
        {
            built++;
            return new FeedbackViewModel(settings, Fake.Of<IEltadorLicense>(), null, null, null, null, null, [], new SmartLogFileFilter(),
                null, null, null, null, null, null, null);
        });
        // Making the factory alone must not run the delegate.
        Assert.Equal(0, built);

        var viewModel = factory.CreateCriticalViewModel(message: "The renderer stopped.");

        Assert.Equal(1, built);
        Assert.Equal(("Grace", "grace@example.org", true), (viewModel.Name, viewModel.MailAddress, viewModel.IncludeLogFiles));
        Assert.Equal(Localization.Feedback.ErrorReport_Defaults_Title, viewModel.Subject);
        Assert.Equal("The renderer stopped.", viewModel.Message);
    }

    [Fact]
    public void TheNewestLogOfEachProgramGoesPlainOlderOnesAndDumpsZippedTooOldOnesNotAtAll()
    {
        // All times are taken from one "now" so the newest-first order does not depend on when
        // each line runs.
        var now = DateTime.Now;
        var newest = Log("Eltador", now);
        var older = Log("Eltador", now.AddDays(-2));
        var host = Log("Host", now.AddDays(-3));
        var dump = Log("Eltador", now.AddHours(-1), LogFileCategory.CrashDump);
        var events = Log("Windows", now);
        // Forty days back is past the kept window, while two and three days back are still inside
        // it.
        var tooOld = Log("Eltador", now.AddDays(-40));
        var files = new List<LogFileData> { tooOld, older, dump, events, host, newest };
        var filter = new SmartLogFileFilter();

        // The filter works on the list itself: the too-old entry is removed from files, and the
        // rest is reordered newest first.
        filter.SortByDateAndRemoveTooOld(files);
        var actions = filter.DetermineLogFileActions(files, includeWindowsEventLogs: false);

        Assert.DoesNotContain(tooOld, files);
        Assert.Equal(files.OrderByDescending(f => f.SortTime), files);
        Assert.Equal(LogFileAction.SendPlain, actions[newest]);
        Assert.Equal(LogFileAction.SendPlain, actions[host]);
        Assert.Equal(LogFileAction.SendZipped, actions[older]);
        Assert.Equal(LogFileAction.SendZipped, actions[dump]);
        Assert.Equal(LogFileAction.DontSend, actions[events]);
        // Windows event logs are sent only when asked for, and then plain.
        Assert.Equal(LogFileAction.SendPlain, filter.DetermineLogFileActions(files, includeWindowsEventLogs: true)[events]);
    }

    [Fact]
    public async Task TheSentZipHoldsTheNewestLogPlainAndOlderOnesInTheNestedZip()
    {
        var dir = Directory.CreateTempSubdirectory("eltador-logs-").FullName;
        // Port 0 lets the system pick a free port, so the real address must be read back from
        // server.Urls.
        await using var server = StandInServer.Create(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        // The feedback endpoint finds the local server through this process-wide variable, which
        // is why the class shares a collection with the uploads tests.
        Environment.SetEnvironmentVariable(WebServicesEndpoints.LocalServerVariable, server.Urls.First());
        var endpoints = new WebServicesEndpoints();
        endpoints.SetCurrentEndpointType(EndpointType.Local);
        var files = new NativeFileSystemProvider(new EmptyLogger());
        Directory.CreateDirectory(Path.Combine(dir, "app"));
        LogFileData Write(string name, DateTime time)
        {
            var path = Path.Combine(dir, "app", name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, time);
            return new LogFileData(files.GetFileInfo(path)) { Application = "Eltador", Description = "Log File", Category = LogFileCategory.Log };
        }
        var logs = new[] { Write("old.log", DateTime.Now.AddDays(-2)), Write("new.log", DateTime.Now) };
        var viewModel = new FeedbackViewModel(null, null, new EmptyLogger(), null, null, null, null,
            [Fake.Of<ILogFileCollector>((m, a) => logs)], new SmartLogFileFilter(), files,
            new FeedbackClient(new HttpProvider(Fake.Of<IWebProxyProvider>()), endpoints.UseFeedbackEndpoint()),
            new FeedbackSettingsDataProvider(null), null, null, null, null);

        // SendDataAsync is not public and is reached by name, so renaming it fails this test only
        // at run time.
        await (Task)typeof(FeedbackViewModel).GetMethod("SendDataAsync", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(viewModel, [true, false, new FeedbackData { Subject = "Crash" }])!;

        using var client = new HttpClient { BaseAddress = new Uri(server.Urls.First()) };
        Assert.Contains("\"Finished\":true", await client.GetStringAsync("test/feedback"));
        using var zip = new ZipArchive(new MemoryStream(await client.GetByteArrayAsync("blobs/feedback/1")));
        // Order() keeps the check independent of the order of entries in the archive.
        Assert.Equal(["log files.txt", "more_log_files.zip", "new.log"], zip.Entries.Select(e => e.FullName).Order());
        using var nested = new ZipArchive(zip.GetEntry("more_log_files.zip")!.Open());
        // In the nested zip an older log keeps its path below the log directory, while the newest
        // sits at the top level under its bare name.
        Assert.Equal(Path.Combine("app", "old.log"), Assert.Single(nested.Entries).FullName);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// FullName differs by program, time and category, so the six fakes stay distinct keys in the
    /// action dictionary.
    /// </summary>
    private static LogFileData Log(string application, DateTime time, LogFileCategory category = LogFileCategory.Log) =>
        new(Fake.Of<IFileInfo>((m, a) => m.Name switch
        {
            "get_FullName" => $"/logs/{application}-{time.Ticks}-{category}.log",
            "get_LastWriteTime" => time,
            _ => null
        }))
        {
            Application = application, Description = "Log File", Category = category
        };
}
