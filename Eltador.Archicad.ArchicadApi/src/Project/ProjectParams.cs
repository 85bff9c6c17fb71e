/*
 * Project path, work-group mode and untitled/teamwork flags, set once at construction and
 * marshalled through ProjectParamsMarshaller.
 */
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling.Project;

namespace Eltador.Archicad.ArchicadApi.Project;

[NativeMarshalling(typeof(ProjectParamsMarshaller))]
public class ProjectParams
{
    public string? ProjectPath { get; init; }
    public int WorkGroupMode { get; init; }
    public bool IsUntitled { get; init; }
    public bool IsTeamwork { get; init; }
}
