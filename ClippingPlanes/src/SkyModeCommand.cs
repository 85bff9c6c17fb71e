namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds SkyMode and supplies the
    /// command name.
    /// </summary>
    public class SkyModeCommand : ToolCommand<SkyMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkyModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public SkyModeCommand(SkyMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3980);
    }
}
