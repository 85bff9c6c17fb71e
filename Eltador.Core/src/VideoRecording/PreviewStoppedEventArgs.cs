/*
 * Carries the renderer result code reported when a video preview ends, so handlers can tell a
 * normal stop from a failure.
 */
using Eltador.RendererApi;
using System;

namespace Eltador.VideoRecording
{
    public class PreviewStoppedEventArgs : EventArgs
    {
        public EltadorResult Result { get; }

        public PreviewStoppedEventArgs(EltadorResult result)
        {
            Result = result;
        }
    }
}
