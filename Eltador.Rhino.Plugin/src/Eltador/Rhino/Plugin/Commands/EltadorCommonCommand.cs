namespace Eltador.Rhino.Plugin.Commands;

using System;
using System.Threading.Tasks;
using global::Rhino;
using global::Rhino.Commands;

/// <summary>
/// Base of the commands whose work is asynchronous (a request to the renderer side). The command
/// returns at once so Rhino's thread stays free for the dispatcher; a failure that is already known
/// fails the command, a later one is written to the command line.
/// </summary>
public abstract class EltadorCommonCommand : BaseCommand
{
    protected abstract Task RunCoreAsync(RhinoDoc doc, RunMode mode);

    protected override Result RunCore(RhinoDoc doc, RunMode mode)
    {
        Task task = RunCoreAsync(doc, mode);
        if (task.IsCompleted)
        {
            if (task.IsFaulted)
            {
                RhinoApp.WriteLine($"{EnglishName}: {task.Exception!.GetBaseException().Message}");
                return Result.Failure;
            }

            return task.IsCanceled ? Result.Cancel : Result.Success;
        }

        task.ContinueWith(
            t => RhinoApp.WriteLine($"{EnglishName}: {t.Exception!.GetBaseException().Message}"),
            TaskContinuationOptions.OnlyOnFaulted);
        return Result.Success;
    }
}
