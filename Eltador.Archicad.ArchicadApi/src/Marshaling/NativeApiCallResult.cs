namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// What a service function of the wrapper returns: its error code, its result and the host's
/// <see cref="Marshaling.CleanupMethod"/> that frees what the result points to (null when nothing does).
/// </summary>
public readonly unsafe struct NativeApiCallResult<TUnmanaged> where TUnmanaged : unmanaged
{
    public readonly HostApiErrCode ErrCode;

    public readonly TUnmanaged Result;

    public readonly delegate* unmanaged[Stdcall]<void*, void> CleanupMethod;

    public NativeApiCallResult(HostApiErrCode errCode, TUnmanaged result, delegate* unmanaged[Stdcall]<void*, void> cleanupMethod)
    {
        ErrCode = errCode;
        Result = result;
        CleanupMethod = cleanupMethod;
    }

    /// <summary>
    /// Hands a copy of the result to the host's cleanup method, which frees what the result points to.
    /// </summary>
    public static void CleanUp(TUnmanaged result, delegate* unmanaged[Stdcall]<void*, void> cleanupMethod)
    {
        if (cleanupMethod != null)
        {
            cleanupMethod(&result);
        }
    }
}
