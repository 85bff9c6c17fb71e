/*
 * Returns the same transformation matrix, given at construction, as the active project's
 * transformation for BIM Track issues on every call.
 */
using Eltador.Collaboration.BimTrack;
using GlmSharp;

namespace Eltador.Proxy.Plugin
{
    public class ProxyBimTrackIssueTransformationProvider : IBimTrackIssueTransformationProvider
    {
        private readonly mat4 _transformation;

        public ProxyBimTrackIssueTransformationProvider(mat4 transformation)
        {
            _transformation = transformation;
        }

        public mat4 GetTransformationFromActiveProject()
        {
            return _transformation;
        }
    }
}
