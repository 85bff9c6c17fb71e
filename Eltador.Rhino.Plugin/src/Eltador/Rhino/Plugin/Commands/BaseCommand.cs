namespace Eltador.Rhino.Plugin.Commands;

using System;
using global::Rhino;
using global::Rhino.Commands;

/// <summary>
/// Base of the synchronous plug-in commands: runs <see cref="RunCore"/> on Rhino's thread and turns an
/// exception into a failed command with its message on the command line.
/// </summary>
public abstract class BaseCommand : Command
{
    protected abstract Result RunCore(RhinoDoc doc, RunMode mode);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        try
        {
            return RunCore(doc, mode);
        }
        catch (Exception e)
        {
            RhinoApp.WriteLine($"{EnglishName}: {e.Message}");
            return Result.Failure;
        }
    }
}
