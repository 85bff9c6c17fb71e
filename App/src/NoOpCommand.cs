namespace App
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Eltador.Common;

    /// <summary>
    /// A fallback command which is used when an unknown command was clicked.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    internal class NoOpCommand : IExternalCommand
    {
        /// <summary>
        /// Executes this command which does nothing.
        /// </summary>
        /// <param name="revit">The data affected by this command.</param>
        /// <param name="message">The error message.</param>
        /// <param name="elements">A list of elements to use.</param>
        /// <returns>The command result.</returns>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // Succeeds without touching the model, so clicking an unresolved button gives no error
            // and no undo entry.
            return Result.Succeeded;
        }
    }
}
