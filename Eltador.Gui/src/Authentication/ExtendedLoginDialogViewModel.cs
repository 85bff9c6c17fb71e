/*
 * Backs a login dialog by holding the entered user name and password, passing them to the
 * authentication manager, and remembering the last successful user name for each authentication
 * target. The target defaults to the current process name. It is used both in the dialog title and
 * as the key for a cache file in the local application data folder, named by a SHA-1 hex digest of
 * the target. The constructor reads that file to prefill Username, and a successful
 * Authenticate_Async call overwrites it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Account.Authentication;
using Eltador.FileSystem;
using Eltador.Localization;

namespace Eltador.Gui.Authentication
{
  public class ExtendedLoginDialogViewModel : ObservableObject
  {
    public ExtendedLoginDialogViewModel(
        IAuthenticationManager authenticationManager,
        IFileSystemProvider fileSystemProvider,
        string authenticationTarget = null)
      : base()
    {
      _authenticationManager = authenticationManager;
      _fileSystemProvider = fileSystemProvider;
      _authenticationTarget = authenticationTarget;

      // A null or empty target falls back to the process name, so each executable gets its own
      // cached user name.
      if (string.IsNullOrEmpty(_authenticationTarget))
      {
        var currentProcess = Process.GetCurrentProcess();
        _authenticationTarget = currentProcess.ProcessName;
      }

      // This runs after the field initializers, so the folder path used by the cache lookup is
      // already set.
      if (TryGetCachedUserName(out var username))
        Username = username;
    }

    public string Title => string.Format(Eltador.Localization.Authentication.Title_Text, _authenticationTarget);

    public string Username
    {
      get => _username;
      set => SetProperty(ref _username, value);
    }

    public string Password
    {
      get => _password;
      set => SetProperty(ref _password, value);
    }

    public object HintText
    {
      get => _hintText;
      set => SetProperty(ref _hintText, value);
    }

    public object LoginFailedText
    {
      get => _loginFailedText;
      set => SetProperty(ref _loginFailedText, value);
    }

    /// <summary>
    /// Returns true only for an AUTHENTICATED status; any exception, including cancellation or a
    /// failed cache write, yields false.
    /// </summary>
    public virtual async Task<bool> Authenticate_Async(CancellationToken cancellationToken = default)
    {
      try
      {
        var result = await _authenticationManager.AuthenticateAsync(Username, Password, cancellationToken);
        var authenticated = (AuthenticationStatus.AUTHENTICATED == result);

        if (authenticated)
          await CacheUserNameAsync(Username);

        return authenticated;
      }
      catch
      {
        // do nothing, returning false indicates that authentication failed
        return false;
      }
    }

    private bool TryGetCachedUserName(out string username)
    {
      var cacheFileName = ComputeCacheFileName();

      if (_fileSystemProvider.Exists(cacheFileName))
      {
        // The whole file content becomes the user name, with no trimming or validation.
        username = _fileSystemProvider.ReadAllText(cacheFileName);

        return true;
      }

      username = null;

      return false;
    }

    private async Task CacheUserNameAsync(string username)
    {
      var cacheFileName = ComputeCacheFileName();
      await _fileSystemProvider.WriteAllTextAsync(cacheFileName, username);
    }

    private string ComputeCacheFileName()
    {
      // Hashes the UTF-16 bytes of the target and strips BitConverter's dashes, giving 40
      // uppercase hex characters as the file name.
      var lpHash = BitConverter.ToString(CacheFilenameHashAlgorithm.ComputeHash(Encoding.Unicode.GetBytes(_authenticationTarget))).Replace("-", "");
      var cacheFileName = Path.Combine(_localAppDataPath, lpHash);

      return cacheFileName;
    }

    private readonly IAuthenticationManager _authenticationManager;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly string _authenticationTarget;
    private string _username;
    private string _password;
    private object _hintText;
    private object _loginFailedText;

    private readonly string _localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    private static SHA1 CacheFilenameHashAlgorithm { get; } = SHA1.Create();
  }
}
