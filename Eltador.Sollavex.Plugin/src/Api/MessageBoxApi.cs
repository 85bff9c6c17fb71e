/*
 * Shows message boxes through the native interface. Each method turns a null title or body into an
 * empty string, pins both strings and wraps them in spans of their exact length. It then passes
 * the spans to the matching native call while the strings are still pinned. ShowQuestion returns
 * the native call's answer unchanged.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    public class MessageBoxApi : IMessageBoxApi
    {
        public unsafe void Show(string title, string body)
        {
            title ??= string.Empty;
            body ??= string.Empty;

            fixed (char* titlePtr = title, bodyPtr = body)
            {
                var titleSpan = new UnmanagedSpan<char>(titlePtr, title.Length);
                var bodySpan = new UnmanagedSpan<char>(bodyPtr, body.Length);
                NativeMessageBoxApi.Show(in titleSpan, in bodySpan);
            }
        }

        public unsafe void ShowCritical(string title, string body)
        {
            title ??= string.Empty;
            body ??= string.Empty;

            fixed (char* titlePtr = title, bodyPtr = body)
            {
                var titleSpan = new UnmanagedSpan<char>(titlePtr, title.Length);
                var bodySpan = new UnmanagedSpan<char>(bodyPtr, body.Length);
                NativeMessageBoxApi.ShowCritical(in titleSpan, in bodySpan);
            }
        }

        public unsafe bool ShowQuestion(string title, string body)
        {
            title ??= string.Empty;
            body ??= string.Empty;

            fixed (char* titlePtr = title, bodyPtr = body)
            {
                var titleSpan = new UnmanagedSpan<char>(titlePtr, title.Length);
                var bodySpan = new UnmanagedSpan<char>(bodyPtr, body.Length);
                // The answer is returned from inside the fixed block, so both strings stay pinned
                // until the native call has returned.
                return NativeMessageBoxApi.ShowQuestion(in titleSpan, in bodySpan);
            }
        }
    }
}
