/*
 * Holds the editable fields of an issue and raises a change notification for each one through
 * SetProperty. Viewports live in a private observable list that outside code reads through a
 * wrapper and changes only through AddViewport, InsertViewport and RemoveViewport. DefaultViewport
 * reads and writes the first entry of that list, creating it on demand. Validation is delegated to
 * a validator attached after construction: until SetValidator is called, GetErrors returns nothing
 * and HasErrors is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Eltador.Collections;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// A collaboration issue held in a BIM Track project. Its first viewport is the default
	/// viewport; title, description and state are validated like those of embedded issues.
	/// </summary>
	public class BimTrackIssue : ObservableObject, IBimTrackIssue
	{
		/// <summary>
		/// Only these three properties are validated and announced through ErrorsChanged; adding a
		/// name here makes GetAllErrors, HasErrors and OnPropertyChanged cover it as well.
		/// </summary>
		private static readonly string[] ValidatedProperties =
			{ nameof(Title), nameof(Description), nameof(State) };

		private readonly ObservableCollection<BimTrackViewport> _viewports = new();
		private ICollaborationIssueValidator _validator;
		private string _title;
		private string _description;
		private CollaborationIssueState _state;
		private string _group;
		private CollaborationUser _assignedTo;
		private DateTimeOffset? _dueDate;
		private BimTrackIssuePhase _phase;
		private BimTrackIssueZone _zone;
		private BimTrackIssueType _type;
		private BimTrackIssuePriority _priority;
		private bool _isRestricted;

		public BimTrackIssue(int bimTrackId, Guid externalGuid, CollaborationUser author, DateTimeOffset creationDate,
			CollaborationIssueCommentCollection comments, bool isArchived = false)
		{
			BimTrackId = bimTrackId;
			ExternalGuid = externalGuid;
			Author = author;
			CreationDate = creationDate;
			LastModified = creationDate;
			// A null comment collection is replaced by an empty one, so Comments is never null.
			Comments = comments ?? new CollaborationIssueCommentCollection(null);
			IsArchived = isArchived;
			// Built once over the private list; that list itself changes only through the viewport
			// methods below.
			Viewports = new Eltador.Collections.ReadOnlyObservableCollection<BimTrackViewport>(_viewports);
		}

		public int Id => BimTrackId;

		public int BimTrackId { get; }

		public Guid ExternalGuid { get; }

		public DateTimeOffset CreationDate { get; }

		public CollaborationUser Author { get; }

		/// <summary>
		/// Through the interface the author is exposed as a name only; a null author gives null.
		/// </summary>
		string ICollaborationIssue.Author => Author?.Name;

		public CollaborationIssueCommentCollection Comments { get; }

		public DateTimeOffset LastModified { get; protected set; }

		public bool IsArchived { get; }

		public BimTrackCustomAttributeCollection CustomAttributes { get; } = new();

		public ObservableCollection<BimTrackDiscipline> Disciplines { get; } = new();

		public ObservableCollection<CollaborationUser> UsersToNotify { get; } = new();

		public ObservableCollection<BimTrackTeam> Confidentiality { get; } = new();

		public IReadOnlyObservableCollection<BimTrackViewport> Viewports { get; }

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string Description
		{
			get => _description;
			set => SetProperty(ref _description, value);
		}

		public CollaborationIssueState State
		{
			get => _state;
			set => SetProperty(ref _state, value);
		}

		public string Group
		{
			get => _group;
			set => SetProperty(ref _group, value);
		}

		public CollaborationUser AssignedTo
		{
			get => _assignedTo;
			set => SetProperty(ref _assignedTo, value);
		}

		public DateTimeOffset? DueDate
		{
			get => _dueDate;
			set => SetProperty(ref _dueDate, value);
		}

		public BimTrackIssuePhase Phase
		{
			get => _phase;
			set => SetProperty(ref _phase, value);
		}

		public BimTrackIssueZone Zone
		{
			get => _zone;
			set => SetProperty(ref _zone, value);
		}

		public BimTrackIssueType Type
		{
			get => _type;
			set => SetProperty(ref _type, value);
		}

		public BimTrackIssuePriority Priority
		{
			get => _priority;
			set => SetProperty(ref _priority, value);
		}

		public bool IsRestricted
		{
			get => _isRestricted;
			set => SetProperty(ref _isRestricted, value);
		}

		/// <summary>
		/// Setting copies the given viewport into the first one, which is added when the issue has
		/// none.
		/// </summary>
		public IViewport DefaultViewport
		{
			// Returns null while the issue has no viewports.
			get => _viewports.FirstOrDefault();
			set
			{
				// Null is ignored rather than clearing anything, and assigning the current default
				// viewport back is skipped so it is never copied onto itself.
				if (value == null || ReferenceEquals(value, DefaultViewport))
				{
					return;
				}
				// With no viewports, AddViewport appends a fresh one at index 0, which then
				// becomes the default.
				BimTrackViewport viewport = _viewports.FirstOrDefault() ?? AddViewport();
				viewport.CopyFrom<IViewport>(value);
			}
		}

		public bool HasErrors => GetAllErrors().Any(r => !r.IsValid);

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public BimTrackViewport AddViewport(BimTrackViewport template = null)
		{
			return InsertViewport(_viewports.Count, template);
		}

		public BimTrackViewport InsertViewport(int index, BimTrackViewport template = null)
		{
			// Without a template the (0, this) constructor is used; with one, the values come from
			// the template; both constructors receive this issue.
			BimTrackViewport viewport = template == null ? new BimTrackViewport(0, this) : new BimTrackViewport(this, template);
			// Marked before it is inserted, so handlers of the collection change already receive a
			// marked viewport.
			viewport.MarkAsFullyConstructed();
			_viewports.Insert(index, viewport);
			return viewport;
		}

		public bool RemoveViewport(BimTrackViewport viewport)
		{
			return _viewports.Remove(viewport);
		}

		/// <summary>
		/// Only Title, Description, State and the default viewport are copied; the other issue
		/// fields, the collections and LastModified stay as they are.
		/// </summary>
		public void CopyFrom(ICollaborationIssue other)
		{
			Title = other.Title;
			Description = other.Description;
			State = other.State;
			if (other.DefaultViewport != null)
			{
				DefaultViewport = other.DefaultViewport;
			}
		}

		public void Touch()
		{
			// Stamped with the local clock and offset; nothing in this class calls it, so edits
			// alone never move LastModified.
			LastModified = DateTimeOffset.Now;
		}

		public void SetValidator(ICollaborationIssueValidator validator)
		{
			// A new validator may change every result, so ErrorsChanged is raised once per
			// validated property.
			_validator = validator;
			foreach (var property in ValidatedProperties)
			{
				ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
			}
		}

		public IEnumerable<CollaborationPropertyValidationResult> GetErrors(string propertyName)
		{
			// With no validator the result is empty; otherwise it holds at most one result, which
			// may also be a valid one.
			var result = _validator?.Validate(this, propertyName);
			return result == null ? Enumerable.Empty<CollaborationPropertyValidationResult>() : new[] { result };
		}

		public IEnumerable<CollaborationPropertyValidationResult> GetAllErrors()
		{
			// Yields up to three results, one for each validated property for which the validator
			// returns a result.
			return ValidatedProperties.SelectMany(GetErrors);
		}

		IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
		{
			// The non-generic form used by data binding returns only the failing results.
			return GetErrors(propertyName).Where(r => !r.IsValid);
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// Edits of other properties leave ErrorsChanged untouched.
			if (ValidatedProperties.Contains(propertyName))
			{
				ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
			}
		}
	}
}
