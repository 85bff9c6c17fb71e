namespace Eltador.Collaboration
{
	/// <summary>
	/// Describes an object capable of validating a <see cref="ICollaborationIssue"/> by delegating back to it.
	/// </summary>
	public interface ICollaborationIssueValidator
	{
		/// <summary>
		/// Forces the given collaboration issue to re-test a property for validity.
		/// </summary>
		/// <param name="issue">The issue on which to test for validity.</param>
		/// <param name="propertyName">The name of the property to be tested.</param>
		/// <returns>Data object representing the validation result.</returns>
		CollaborationPropertyValidationResult Validate(ICollaborationIssue issue, string propertyName);
	}
}
