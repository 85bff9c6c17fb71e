namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds ProjectionMode and supplies
    /// the command name.
    /// </summary>
    public class ProjectionModeCommand : ToolCommand<ProjectionMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectionModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public ProjectionModeCommand(ProjectionMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3634);
    }
}
