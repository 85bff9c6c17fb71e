/*
 * Manual-transaction Revit command with an empty body, inheriting from ResolvingCommand over
 * ToolCommands.RunToolCommand.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    [Regeneration(RegenerationOption.Manual)]
    public class ThirdButtonCommand : ResolvingCommand<ToolCommands.RunToolCommand>
    {
    }
}
