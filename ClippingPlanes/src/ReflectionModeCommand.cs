namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds ReflectionMode and supplies
    /// the command name.
    /// </summary>
    public class ReflectionModeCommand : ToolCommand<ReflectionMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectionModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public ReflectionModeCommand(ReflectionMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(3805);
    }
}
