/*
 * Forwards window, version, console and loop-mode calls to native code through a shared handle,
 * checking each result with HandleResult under the method's name and returning it. The two version
 * calls take no instance and instead fill a caller-provided text buffer.
 */
using System;
using System.Text;

namespace Eltador.RendererApi
{
    internal class EltadorWindowApi : IEltadorWindowApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorWindowApi(IEltadorApiHandle eltadorHandle)
        {
            this._eltadorHandle = eltadorHandle;
        }

        public EltadorResult GetRenderWindowHandle(out IntPtr hWnd)
        {
            var result = _eltadorHandle.Api.Eltador_GetRenderWindowHandle(_eltadorHandle.Instance, out hWnd);
            _eltadorHandle.HandleResult(result, nameof(GetRenderWindowHandle));
            return result;
        }

        public EltadorResult GetVersion(out string version)
        {
            // This 100-character buffer's capacity is passed as the size limit. The text is read
            // back into version whatever the result code is.
            var sb = new StringBuilder(100);
            var result = _eltadorHandle.Api.Eltador_GetVersion(sb, (ulong)sb.Capacity);
            _eltadorHandle.HandleResult(result, nameof(GetVersion));

            version = sb.ToString();
            return result;
        }

        public EltadorResult GetVersionWithBuild(out string version)
        {
            var sb = new StringBuilder(100);
            var result = _eltadorHandle.Api.Eltador_GetVersionWithBuild(sb, (ulong)sb.Capacity);
            _eltadorHandle.HandleResult(result, nameof(GetVersionWithBuild));

            version = sb.ToString();
            return result;
        }

        public EltadorResult SetConsoleEnabled(bool enableConsole)
        {
            var result = _eltadorHandle.Api.Eltador_SetConsoleEnabled(_eltadorHandle.Instance, enableConsole);
            _eltadorHandle.HandleResult(result, nameof(SetConsoleEnabled));
            return result;
        }

        public EltadorResult WaitForLoopModeIdle()
        {
            var result = _eltadorHandle.Api.Eltador_WaitForLoopModeIdle(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(WaitForLoopModeIdle));
            return result;
        }
    }
}
