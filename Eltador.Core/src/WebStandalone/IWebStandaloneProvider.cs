using System;

namespace Eltador.WebStandalone
{
    /// <summary>
    /// Web standalone storage as the program uses it: the user's account when signed in, license-based storage
    /// otherwise.
    /// </summary>
    public interface IWebStandaloneProvider : IAccountWebStandaloneProvider, IDisposable
    {
    }
}
