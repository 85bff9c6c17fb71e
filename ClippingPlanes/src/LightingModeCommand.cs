namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds LightingMode and supplies the
    /// command name.
    /// </summary>
    public class LightingModeCommand : ToolCommand<LightingMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LightingModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public LightingModeCommand(LightingMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3695);
    }
}
