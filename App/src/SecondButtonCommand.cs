/*
 * Manual-transaction Revit command with an empty body, inheriting from ResolvingCommand over
 * SecondaryCommands.RunSecondaryCommand.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class SecondButtonCommand : ResolvingCommand<SecondaryCommands.RunSecondaryCommand>
    {
    }
}
