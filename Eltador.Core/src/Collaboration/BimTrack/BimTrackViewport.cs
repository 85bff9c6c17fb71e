/*
 * Holds one viewpoint of a BIM Track issue as observable engine-side state: name, pin position,
 * image id, camera position and orientation, and a last-modified stamp. The constructor that takes
 * a dto converts the BIM Track camera and pinpoint into engine coordinates through
 * BimTrackToEltadorConverter, and ToSummary converts them back into a ViewpointInput. After
 * MarkAsFullyConstructed, a property change sets LastModified to the current time. The dto and
 * copy constructors therefore assign values first and call MarkAsFullyConstructed last.
 */
using System;
using Eltador.BimTrack.Integration.DTOs;
using GlmSharp;

namespace Eltador.Collaboration.BimTrack
{
    public class BimTrackViewport : ObservableObject, IViewport
    {
        /// <summary>
        /// Stays false while a constructor fills in properties, so that loading values is not
        /// recorded as an edit.
        /// </summary>
        private bool _fullyConstructed = false;

        private string _name;

        private vec3? _position;

        private Guid _viewportImage;

        private vec3? _cameraPosition;

        /// <summary>
        /// Starts at identity rather than null. CameraPosition, not this field, decides whether a
        /// camera exists.
        /// </summary>
        private quat? _cameraCameraOrientation = quat.Identity;

        private DateTimeOffset _lastModified;

        public int Id { get; }

        public IBimTrackIssue Owner { get; }

        ICollaborationIssue IViewport.Owner => Owner;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public vec3? Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        public Guid Image
        {
            get => _viewportImage;
            set => SetProperty(ref _viewportImage, value);
        }

        public vec3? CameraPosition
        {
            get => _cameraPosition;
            set => SetProperty(ref _cameraPosition, value);
        }

        public quat? CameraOrientation
        {
            get => _cameraCameraOrientation;
            set => SetProperty(ref _cameraCameraOrientation, value);
        }

        public DateTimeOffset LastModified
        {
            get => _lastModified;
            protected set => SetProperty(ref _lastModified, value);
        }

        public BimTrackViewport(int id, BimTrackIssue owner)
        {
            Id = id;
            Owner = owner;
        }

        /// <summary>
        /// The camera, pin and image are set only when the dto has them. The image's long id is
        /// packed into a Guid by IdToGuid.
        /// </summary>
        public BimTrackViewport(Viewpoint dto, BimTrackIssue owner) : this(dto.Id, owner)
        {
            Name = dto.ViewName;
            
            if (dto.PerspectiveCamera != null)
            {
                var (position, orientation) = BimTrackToEltadorConverter.ToEltadorTransform(
                    dto.PerspectiveCamera.CameraPosition, 
                    dto.PerspectiveCamera.CameraDirection,
                    dto.PerspectiveCamera.CameraUpVector);
                CameraPosition = position;
                CameraOrientation = orientation;
            }

            var pointe = dto.Pinpoint?.Position;
            if (pointe != null)
            {
                Position = BimTrackToEltadorConverter.Point3DToVec3(pointe);
            }

            if (dto.Image != null)
            {
                Image = BimTrackToEltadorConverter.IdToGuid(dto.Image.Id);
            }
            
            MarkAsFullyConstructed();
        }

        public BimTrackViewport(BimTrackIssue owner, BimTrackViewport template)
        {
            Owner = owner;
            Id = template.Id;
            this.CopyFrom(template);
            // The copied values did not change LastModified because the object is not yet marked,
            // so the template's stamp is restored here.
            LastModified = template.LastModified;

            MarkAsFullyConstructed();
        }

        /// <summary>
        /// Skipping LastModified keeps its own setter from recursing. For example, setting Name
        /// after construction sets LastModified once, and that change stops here.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (_fullyConstructed && propertyName != nameof(LastModified))
            {
                LastModified = DateTimeOffset.Now;
            }
        }

        public void MarkAsFullyConstructed()
        {
            _fullyConstructed = true;
        }

        public ViewpointInput ToSummary()
        {
            PerspectiveCamera perspectiveCamera = null;
            // A perspective camera is built only when CameraPosition is set. Its orientation is
            // read with .Value, which relies on it being non-null.
            if (CameraPosition != null)
            {
                var (direction, up) = BimTrackToEltadorConverter.QuatToPoint3Ds(CameraOrientation.Value);
                perspectiveCamera = new PerspectiveCamera
                {
                    CameraPosition = BimTrackToEltadorConverter.Vec3ToPoint3D(CameraPosition.Value),
                    CameraDirection = direction,
                    CameraUpVector = up,
                    FieldOfView = 45
                };
            }
            // Without a camera, the view type is Isometric and PerspectiveCamera is null.
            return new ViewpointInput
            {
                ViewType = perspectiveCamera != null ? ViewType.Perspective : ViewType.Isometric,
                ViewName = Name,
                PerspectiveCamera = perspectiveCamera,
                ManualLocation = Position != null ? BimTrackToEltadorConverter.Vec3ToPoint3D(Position.Value) : null,
            };
        }

        /// <summary>
        /// A viewport counts as empty when it has no camera, no pin and no image. The name is not
        /// checked.
        /// </summary>
        public bool CheckIfEmpty()
        {
            return this.CameraPosition == null && this.Position == null && this.Image == Guid.Empty;
        }
    }
}
