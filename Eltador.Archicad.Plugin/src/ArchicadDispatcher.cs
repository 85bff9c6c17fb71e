/*
 * Routes work onto the host's API thread. The base CadDispatcher runs calls in wait mode, and the
 * base Dispatch method is handed to Archicad as a callback. The thread that constructs the object
 * is recorded, and VerifyAccess rejects API use from any other thread.
 */
using System;
using System.Threading;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Logging;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin
{
  public class ArchicadDispatcher : CadDispatcher, IArchicadDispatcher
  {
    #region constants

    #endregion constants

    #region members

    #region unmanaged members

    private readonly IHostApi _hostApi;
    private readonly HostApi.OnDispatcher _execute;

    #endregion unmanaged members

    private readonly Thread _dispatcherThread;

    #endregion members

    #region methods

    public ArchicadDispatcher(IHostApi hostApi, IOperatingSystemDispatcher internalDispatcher, ILogger logger)
      : base(internalDispatcher, DispatchMode.Wait, new DispatchQueue(logger), logger)
    {
      _hostApi = hostApi;
      // Kept in a field so the delegate given to native code is not garbage collected while
      // Archicad still holds it.
      _execute = Dispatch;

      _dispatcherThread = Thread.CurrentThread;
      HostApiErrCode errorCode = RegisterDispatchCallback();

      if (errorCode != HostApiErrCode.NONE)
      {
        throw new ArchicadInternalException(errorCode, "Failed to register API dispatch callback.");
      }
    }

    private HostApiErrCode RegisterDispatchCallback()
    {
      return _hostApi.ELTADOR_RegisterDispatcherCallback(_execute);
    }
    #endregion methods

    public void VerifyAccess()
    {
      if (Thread.CurrentThread != _dispatcherThread)
        throw new InvalidOperationException("No API access in this thread.");
    }
  }
}
