/*
 * Reads native project parameters into the managed ProjectParams, in one direction only;
 * ConvertToUnmanaged throws NotSupportedException.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Project;

[CustomMarshaller(typeof(Archicad.ArchicadApi.Project.ProjectParams), MarshalMode.Default, typeof(NativeToManaged))]
public static class ProjectParamsMarshaller
{
    /// <summary>
    /// Field order defines the native layout; the fields are filled from native memory and never
    /// set in managed code.
    /// </summary>
    public readonly struct ProjectParams : IDemarshalable<Archicad.ArchicadApi.Project.ProjectParams>
    {
        private readonly IntPtr ProjectPath;
        private readonly int WorkGroupMode;
        private readonly sbyte Untitled;
        private readonly sbyte Teamwork;

        /// <summary>
        /// Marshal.PtrToStringUni returns null for a zero pointer, so ProjectPath can be null; the
        /// two sbyte flags are converted with ToBool.
        /// </summary>
        public Archicad.ArchicadApi.Project.ProjectParams Demarshal() => new()
        {
            ProjectPath = Marshal.PtrToStringUni(ProjectPath),
            WorkGroupMode = WorkGroupMode,
            IsUntitled = Untitled.ToBool(),
            IsTeamwork = Teamwork.ToBool()
        };
    }

    public static class NativeToManaged
    {
        public static Archicad.ArchicadApi.Project.ProjectParams ConvertToManaged(ProjectParams unmanaged) => unmanaged.Demarshal();

        public static ProjectParams ConvertToUnmanaged(Archicad.ArchicadApi.Project.ProjectParams managed) => throw new NotSupportedException();
    }
}
