/*
 * Adapts the renderer API's logging interface to the application ILogger. It translates log levels
 * and passes scopes straight through, so renderer messages land in the application's log.
 */
using System;
using Eltador.Logging;
using RendererApiLogger = Eltador.RendererApi.IRendererLogger;
using RendererApiLogLevel = Eltador.RendererApi.RendererLogLevel;

namespace Eltador.Renderer
{
    public class RendererLogger : RendererApiLogger
    {
        private readonly ILogger _logger;

        public RendererLogger(ILogger logger)
        {
            _logger = logger;
        }

        #region IRendererLogger Interface

        public void Log(RendererApiLogLevel level, string text)
        {
            _logger.Log(Convert(level), text);
        }

        #endregion

        #region IRendererLogger Interface

        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            // Disposing the returned handle ends the scope in the application logger.
            return _logger.BeginScope(textBegin, textEnd);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the three renderer levels to Info, Warn and Error; any other value throws
        /// ArgumentOutOfRangeException, so Log fails rather than writing.
        /// </summary>
        private LogLevel Convert(RendererApiLogLevel logLevel)
        {
            switch (logLevel)
            {
                case RendererApiLogLevel.INFORMATION:
                    return LogLevel.Info;

                case RendererApiLogLevel.WARNING:
                    return LogLevel.Warn;

                case RendererApiLogLevel.ERROR:
                    return LogLevel.Error;

                default:
                    throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
            }
        }

        #endregion
    }
}
