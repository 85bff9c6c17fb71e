namespace MaterialConversion
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;

	/// <summary>
	/// Provides a default command availability class.
	/// </summary>
	public class CommandAvailability : IExternalCommandAvailability
	{
		#region Public Methods

		/// <summary>
		/// Returns true so that the command is always available.
		/// </summary>
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
		{
			// No check of the document or selection is made, so the command stays enabled in every
			// context.
			return true;
		}

		#endregion Public Methods
	}
}
