/*
 * Read-only Revit command with an empty body, inheriting from ResolvingCommand over
 * RenderingViewButton.SaveRenderingCommand.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Journaling(JournalingMode.NoCommandData)]
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.ReadOnly)]
    internal class PreviewCommand : ResolvingCommand<RenderingViewButton.SaveRenderingCommand>
    {
    }
}
