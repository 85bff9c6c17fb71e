namespace App
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Represents a fall-back command availability which is always available.
    /// </summary>
    public class AlwaysAvailable : IExternalCommandAvailability
    {
        /// <summary>
        /// Determines if this command is available or not.
        /// </summary>
        /// <returns>Always returns <c>true</c>.</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Keeps the button enabled in every context, including when no document is open.
            return true;
        }
    }
}
