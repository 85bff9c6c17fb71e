/*
 * Keeps an embedded issue's text fields and state as observable properties, along with the camera,
 * marker position and image of its single viewport. Each edit raises a change notification through
 * SetProperty. The issue serves as its own viewport, so DefaultViewport and Owner both return the
 * instance and are left out of JSON, while assigning another viewport copies that viewport's
 * values in. Validation runs through a validator attached later by SetValidator, which answers
 * GetErrors per property; edits of Title, Description or State raise ErrorsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.Collaboration
{
    /// <summary>
    /// An issue embedded in the document. The issue is its own default viewport, so camera,
    /// marker position and image are stored with it.
    /// </summary>
    public class CollaborationIssue : ObservableObject, IEmbeddedCollaborationIssue
    {
        private static readonly string[] ValidatedProperties =
            { nameof(Title), nameof(Description), nameof(State) };

        private ICollaborationIssueValidator _validator;
        private string _title;
        private string _description;
        private CollaborationIssueState _state;
        private vec3? _position;
        private quat? _cameraOrientation;
        private vec3? _cameraPosition;
        private Guid _image;

        public CollaborationIssue(int id, Guid externalGuid, string author, DateTimeOffset creationDate,
            CollaborationIssueCommentCollection comments)
        {
            Id = id;
            ExternalGuid = externalGuid;
            Author = author;
            CreationDate = creationDate;
            LastModified = creationDate;
            // A null collection is replaced by an empty one, so Comments is never null.
            Comments = comments ?? new CollaborationIssueCommentCollection(null);
        }

        /// <summary>
        /// Takes the comments, the editable fields and the viewport of the template.
        /// </summary>
        public CollaborationIssue(int id, Guid externalGuid, string author, DateTimeOffset creationDate,
            ICollaborationIssue template)
            : this(id, externalGuid, author, creationDate, template.Comments)
        {
            // Runs after the chained constructor has stored template.Comments as is, so both
            // issues share one comment collection unless it is null; no validator is attached yet,
            // so copying the fields computes no results.
            CopyFrom(template);
        }

        public int Id { get; }

        public Guid ExternalGuid { get; }

        public DateTimeOffset CreationDate { get; }

        public string Author { get; }

        public CollaborationIssueCommentCollection Comments { get; }

        public DateTimeOffset LastModified { get; protected set; }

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

        public vec3? Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        public quat? CameraOrientation
        {
            get => _cameraOrientation;
            set => SetProperty(ref _cameraOrientation, value);
        }

        public vec3? CameraPosition
        {
            get => _cameraPosition;
            set => SetProperty(ref _cameraPosition, value);
        }

        [ResourceGuid]
        public Guid Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        /// <summary>
        /// The issue itself; setting another viewport copies its values into the issue.
        /// </summary>
        [JsonIgnore]
        public IViewport DefaultViewport
        {
            // Returns the issue itself, so code that edits the default viewport edits the issue.
            get => this;
            set
            {
                if (value != null && !ReferenceEquals(value, this))
                {
                    // Copies only the IViewport members of value; assigning null or the issue
                    // itself changes nothing.
                    this.CopyFrom<IViewport>(value);
                }
            }
        }

        /// <summary>
        /// Owner and DefaultViewport both return this; ignoring them keeps Newtonsoft from meeting
        /// a reference loop, and the viewport data is already written through the plain fields.
        /// </summary>
        [JsonIgnore]
        public ICollaborationIssue Owner => this;

        /// <summary>
        /// Computed from the validator on every read, so it is never stored.
        /// </summary>
        [JsonIgnore]
        public bool HasErrors => GetAllErrors().Any(r => !r.IsValid);

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void CopyFrom(ICollaborationIssue other)
        {
            Title = other.Title;
            Description = other.Description;
            State = other.State;
            if (other.DefaultViewport != null)
            {
                // When other is a CollaborationIssue, its default viewport is other itself, so
                // this copies other's viewport values into this issue.
                DefaultViewport = other.DefaultViewport;
            }
        }

        public void Touch()
        {
            LastModified = DateTimeOffset.Now;
        }

        public void SetValidator(ICollaborationIssueValidator validator)
        {
            // Replacing the validator can change every result, so each validated property is
            // announced again.
            _validator = validator;
            foreach (var property in ValidatedProperties)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
            }
        }

        /// <summary>
        /// The validator's result for the property; empty when there is no validator or no rule
        /// for that property.
        /// </summary>
        public IEnumerable<CollaborationPropertyValidationResult> GetErrors(string propertyName)
        {
            // The validator is asked afresh on each call; no results are cached.
            var result = _validator?.Validate(this, propertyName);
            return result == null ? Enumerable.Empty<CollaborationPropertyValidationResult>() : new[] { result };
        }

        public IEnumerable<CollaborationPropertyValidationResult> GetAllErrors()
        {
            // Concatenates the GetErrors results for Title, Description and State, in that order.
            return ValidatedProperties.SelectMany(GetErrors);
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            // Data binding sees only the failing results.
            return GetErrors(propertyName).Where(r => !r.IsValid);
        }

        /// <summary>
        /// Edits of the validated fields are checked again.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (ValidatedProperties.Contains(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
