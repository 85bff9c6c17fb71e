namespace Access
{
    /// <summary>
    /// Localized texts of the command.
    /// </summary>
    public class ResourceStrings : StringResourceBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileInfoProvider">Provider of file information</param>
        /// <param name="exportContext">Context of the export</param>
        public ResourceStrings(IFileInfoProvider fileInfoProvider, ExportContext exportContext)
            : base(fileInfoProvider, exportContext) { }

        /// <inheritdoc />
        public override string ButtonLabel => LocalizedStrings.Get(1463);

        /// <inheritdoc />
        public override string Description => LocalizedStrings.Get(1623);

        /// <inheritdoc />
        public override string ToolTip => LocalizedStrings.Get(1795);

        /// <inheritdoc />
        public override string MenuText => LocalizedStrings.Get(1910);

        /// <inheritdoc />
        public override string PromptText => LocalizedStrings.Get(2021);
    }
}
