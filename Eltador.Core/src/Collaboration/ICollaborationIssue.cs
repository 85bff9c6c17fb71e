using System;
using System.ComponentModel;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Defines a generic collaboration issue.
	/// </summary>
	public interface ICollaborationIssue : INotifyPropertyChanged, INotifyDataErrorInfo
	{
		/// <summary>
		/// Gets a unique identifier for the collaboration issue.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// Gets a external unique identifier for the collaboration issue.
		/// </summary>
		Guid ExternalGuid { get; }

		/// <summary>
		/// Gets the creation date of this collaboration issue.
		/// </summary>
		DateTimeOffset CreationDate { get; }

		/// <summary>
		/// Gets the author of this collaboration issue.
		/// Should never be null. The viewer checks if the logged in user is different from the last comment author before allowing to save.
		/// </summary>
		string Author { get; }

		/// <summary>
		/// Gets the comments associated with this collaboration issue.
		/// </summary>
		CollaborationIssueCommentCollection Comments { get; }

		/// <summary>
		/// Gets or sets the title of this collaboration issue.
		/// </summary>
		string Title { get; set; }

		/// <summary>
		/// Gets or sets the description of this collaboration issue.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the state of this collaboration issue.
		/// </summary>
		CollaborationIssueState State { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the default camera position/orientation of this collaboration issue.
		/// </summary>
		IViewport DefaultViewport { get; set; }

		/// <summary>
		/// Gets a timestamp giving information on when this issue was last modified.
		/// </summary>
		DateTimeOffset LastModified { get; }

		/// <summary>
		/// Performs a deep copy of all data contained in this object by reading values from another instance of the same type.
		/// Factory methods specified in <see cref="ICollaborationIssue"/> should delegate to this.
		/// </summary>
		/// <param name="other">The object to copy the data from.</param>
		void CopyFrom(ICollaborationIssue other);

		/// <summary>
		/// Sets last modified to the current time.
		/// </summary>
		void Touch();

		/// <summary>
		/// Hooks up the given validator to be used for collecting validation errors.
		/// </summary>
		void SetValidator(ICollaborationIssueValidator validator);

		/// <summary>
		/// Returns validation errors for the given property or a set of validation results for the whole issue as a data object.
		/// </summary>
		System.Collections.Generic.IEnumerable<CollaborationPropertyValidationResult> GetErrors(string propertyName);

		/// <summary>
		/// Returns all validation errors known by this issue.
		/// </summary>
		System.Collections.Generic.IEnumerable<CollaborationPropertyValidationResult> GetAllErrors();
	}
}
