/*
 * Read-only Revit command with an empty body, inheriting from ResolvingCommand over
 * ScreenshotCommands.TakeScreenshotCommand.
 */
using Autodesk.Revit.Attributes;

namespace App
{
    [Transaction(TransactionMode.ReadOnly)]
    [Journaling(JournalingMode.NoCommandData)]
    [Regeneration(RegenerationOption.Manual)]
    internal class ScreenshotCommand : ResolvingCommand<ScreenshotCommands.TakeScreenshotCommand>
    {
    }
}
