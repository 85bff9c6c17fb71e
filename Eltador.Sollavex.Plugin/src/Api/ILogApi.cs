/*
 * Disposable contract whose only member takes a LogLevel and returns nothing.
 */
using System;

namespace Eltador.Sollavex.Plugin.Api;

public interface ILogApi : IDisposable
{
    void SetLogLevel(LogLevel level);
}
