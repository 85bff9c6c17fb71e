using System;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Marshaling;

namespace Eltador.Archicad.ArchicadApi;

/// <summary>
/// Intended to be used in a using statement.
/// Service functions return an ApiCallResult that may have an error code or a malloc that needs freeing, and may return a number of different types.
/// We need different methods to undo the marshalling and free the malloc, depending on the return type.
/// </summary>
public sealed partial class ApiCallResult<TMarshalableResult, TResult>: Disposable where TMarshalableResult : unmanaged
{
    private readonly HostApiErrCode _errCode;
    private readonly TMarshalableResult _result;
    private readonly string _methodName;
    private Action<TMarshalableResult>? _cleanupAction;
    private readonly object _cleanupLock = new object();

    public ApiCallResult(
        HostApiErrCode errCode,
        in TMarshalableResult result,
        Action<TMarshalableResult>? cleanupAction,
        string methodName)
    {
        _methodName = methodName;
        _errCode = errCode;
        _result = result;
        _cleanupAction = cleanupAction;
    }

    /// <summary>
    /// Throws before the demarshaler runs, so on a failed call the native result is never read; the
    /// pending cleanup still runs on Dispose.
    /// </summary>
    public TResult GetResult(Func<TMarshalableResult, TResult> demarshaler)
    {
        if (_errCode != HostApiErrCode.NoError)
        {
            throw new ArchicadInternalException(_errCode, _methodName);
        }
        
        return demarshaler(_result);
    }

    public TDisposableResult GetResultScope<TDisposableResult>(
        Func<TResult, Action, TDisposableResult> demarshaler) where TDisposableResult: ResultScope<TDisposableResult>
    {
        if (_errCode != HostApiErrCode.NoError)
        {
            throw new ArchicadInternalException(_errCode, _methodName);
        }

        // A scope without a cleanup would leave native memory with no owner, so this is rejected
        // rather than returning an empty scope.
        if (_cleanupAction == null)
        {
            throw new NotSupportedException("Demarshalling to a scope requires a cleanup method.");
        }

        return demarshaler(GetResult(), WrapCleanup());
    }

    private Action WrapCleanup()
    {
        // Ownership of the cleanup moves to the returned scope; clearing the field makes the later
        // Dispose of this object a no-op, so memory is freed once.
        Action<TMarshalableResult> cleanup = _cleanupAction!;
        // The handle keeps the delegate reachable until the scope invokes it, even after this
        // object is collected.
        System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(cleanup);
        _cleanupAction = null;
        return () =>
        {
            cleanup(_result);
            // Object is done, free the handle so the GC can collect it.
            handle.Free();
        };
    }

    private void CleanUp()
    {
        // The lock plus the null check make cleanup run at most once, even when Dispose is called
        // twice or from two threads.
        lock (_cleanupLock)
        {
            if (_cleanupAction == null)
            {
                return;
            }

            try
            {
                _cleanupAction?.Invoke(_result);
            }
            catch (Exception ex)
            {
                throw new ArchicadInternalException($"Failed to clean up result for {_methodName}.", ex);
            }
            finally
            {
                // Cleared even when the cleanup throws, so a failed free is never retried.
                _cleanupAction = null;
            }
        }
    }

    protected override void Dispose(bool b)
    {
        CleanUp();
    }
}
