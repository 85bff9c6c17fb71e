/*
 * Manual transaction mode lets the inherited ResolvingCommand over
 * RenderCommands.StartRenderCommand open its own model transactions.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    [Transaction(TransactionMode.Manual)]
    internal class RenderStartCommand : ResolvingCommand<RenderCommands.StartRenderCommand>
    {
    }
}
