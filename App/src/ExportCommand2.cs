/*
 * Read-only Revit command with an empty body, inheriting from ResolvingCommand over
 * ExportCommands.RunExportCommand.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    [Transaction(TransactionMode.ReadOnly)]
    internal class ExportCommand2 : ResolvingCommand<ExportCommands.RunExportCommand>
    {
    }
}
