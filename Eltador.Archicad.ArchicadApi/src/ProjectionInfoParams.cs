/*
 * 3D projection settings converted through LayoutMarshaller to a native layout. They are read and
 * written by the IHostApi projection-set calls. The isPersp flag records the projection type,
 * while the perspective and axonometric blocks are both always present.
 */
using Eltador.Marshaling;

namespace Eltador.Archicad.ArchicadApi;

[Serializable]
[System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<ProjectionInfoParams, Marshaling.NativeLayout.ProjectionInfoParams>))]
public struct ProjectionInfoParams
{
    public Bool isPersp; // va_3DProjectionType
    public Guid camGuid;
    public Guid actCamSet;

    public PerspectiveParams persp;
    public AxonometricParams axono;
}
