namespace App
{
    using Autodesk.Revit.DB;

    using Eltador.Common;

    /// <summary>
    /// Represents the project state for a particular view.
    /// </summary>
    public class View3DPreset : ViewPresetBase
    {
        /// <summary>
        /// A backing field for <see cref="Document"/>.
        /// </summary>
        private readonly Document document;

        /// <summary>
        /// A backing field for <see cref="View"/>.
        /// </summary>
        private readonly View3D view;

        /// <summary>
        /// Initializes a new instance of the <see cref="View3DPreset" /> class.
        /// </summary>
        /// <param name="document">The active document.</param>
        /// <param name="view">The currently active 3D view.</param>
        /// <param name="isFavorite">A value indicating whether this state is a favorite.</param>
        /// <param name="settings">A set of project-related settings to apply for the project.</param>
        /// <param name="cameraParams">A structure representing technical details of the current camera.</param>
        /// <param name="sunPosition">A structure representing the current sun position.</param>
        public View3DPreset(
            Document document,
            View3D view,
            bool isFavorite,
            ProjectStatus settings,
            CameraDefinitions.CameraParams cameraParams,
            SunPositionData sunPosition)
            : base()
        {
            // Only the view name may be null here; document is dereferenced directly, so a null
            // document throws before the remaining properties are set.
            this.document = document;
            this.view = view;
            this.Name = view?.ViewName;
            this.ProjectName = document.Title;
            this.IsFavorite = isFavorite;
            this.ProjectState = settings;
            this.Camera = cameraParams;
            this.SunPosition = sunPosition;
        }

        /// <summary>
        /// Gets the document for this project state.
        /// </summary>
        public Document Document => this.document;

        /// <summary>
        /// Gets the 3D view for this project state.
        /// </summary>
        public View3D View => this.view;

        /// <summary>
        /// Gets the name of this project state.
        /// </summary>
        public override string Name
        {
            get
            {
                // A null view and a still-valid view both take the plain name; only a view that
                // has been deleted or invalidated in Revit gets the marker.
                if (View?.IsValidObject != false)
                {
                    return base.Name;
                }

                // Flags a preset whose view no longer exists, e.g. "Level 1" becomes "Level 1
                // (*)".
                return $"{base.Name} (*)";
            }
        }
    }
}
