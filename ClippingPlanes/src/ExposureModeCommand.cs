namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds ExposureMode and supplies the
    /// command name.
    /// </summary>
    public class ExposureModeCommand : ToolCommand<ExposureMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExposureModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public ExposureModeCommand(ExposureMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3927);
    }
}
