using System;
using System.Runtime.Versioning;

namespace Eltador.Threading;

/// <summary>
/// The host's main thread on Linux (the stand-in hosts): their add-on runs the dispatcher callback
/// on that thread already, so the action runs in place.
/// </summary>
[SupportedOSPlatform("linux")]
public class LinuxDispatcher : IOperatingSystemDispatcher
{
    public void Invoke(Action action)
    {
        action();
    }
}
