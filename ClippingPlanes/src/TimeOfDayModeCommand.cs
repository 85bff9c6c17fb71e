namespace ClippingPlanes
{
    /// <summary>
    /// All mode handling lives in ToolCommand; this class only binds TimeOfDayMode and supplies the
    /// command name.
    /// </summary>
    public class TimeOfDayModeCommand : ToolCommand<TimeOfDayMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOfDayModeCommand"/> class.
        /// </summary>
        /// <param name="setting">The Eltador setting</param>
        /// <param name="context">The main plugin</param>
        public TimeOfDayModeCommand(TimeOfDayMode setting, ExportContext context) : base(setting, context)
        {
        }

        /// <inheritdoc />
        public override string EnglishName => Strings.Get(4037);
    }
}
