namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds ResolutionMode and supplies
    /// the command name.
    /// </summary>
    public class ResolutionModeCommand : ToolCommand<ResolutionMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolutionModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public ResolutionModeCommand(ResolutionMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3866);
    }
}
