/*
 * Supplies the display name, description, category, tooltip and help text for the base class by
 * looking each one up in Strings by numeric id on every read, and passes its two dependencies
 * straight to the base constructor.
 */
namespace ClippingPlanes
{
    public class ResourceStrings : ResourceStringBase
    {
        public ResourceStrings(FileInfoProvider fileInfoProvider, ExportLog exportLog) : base(fileInfoProvider, exportLog)
        {
        }

        public override string DisplayName => Strings.Get(1463);
        public override string Description => Strings.Get(1623);
        public override string Category => Strings.Get(1795);
        public override string Tooltip => Strings.Get(1910);
        public override string HelpText => Strings.Get(2021);
    }
}
