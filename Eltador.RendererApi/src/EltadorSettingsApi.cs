/*
 * Sends settings to the renderer as console commands. Direct commands can optionally wait for
 * execution, while key/value settings are first turned into a command string and then sent without
 * waiting.
 */
namespace Eltador.RendererApi
{
    internal class EltadorSettingsApi : IEltadorSettingsApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorSettingsApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public void ExecuteConsoleCommand(string command, bool waitForExecution = false)
        {
            // waitForExecution is passed through unchanged; the default of false sends the command
            // without asking the native side to wait.
            var r = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance, command, waitForExecution);
            _eltadorHandle.HandleResult(r, nameof(ExecuteConsoleCommand));
        }

        public void SetSettingsValue(string key, string value)
        {
            // The helper converts the key and value into a single console command. It then always
            // runs with waitForExecution false, and no result code is returned to the caller.
            var command = RendererSettingsCommandHelper.ParseAsCommand(key, value);
            var r = _eltadorHandle.Api.Eltador_ExecuteConsoleCommand(_eltadorHandle.Instance, command, false);
            _eltadorHandle.HandleResult(r, nameof(SetSettingsValue));
        }
    }
}
