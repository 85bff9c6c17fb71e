namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds ShadowMode and supplies the
    /// command name.
    /// </summary>
    public class ShadowModeCommand : ToolCommand<ShadowMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShadowModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public ShadowModeCommand(ShadowMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3740);
    }
}
