/*
 * Disposable license session exposing its key and an expiry flag, with an asynchronous end call.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.License
{
    public interface ILicenseSession : IDisposable
    {
        string LicenseKey { get; }

        bool IsExpired { get; }

        Task EndSessionAsync();
    }
}
