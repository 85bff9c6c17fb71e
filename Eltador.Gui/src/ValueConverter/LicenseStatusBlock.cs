namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// One piece of a <see cref="LicenseStatusDocument" />.
    /// </summary>
    public class LicenseStatusBlock
    {
        public LicenseStatusBlock(string text, LicenseStatusBlockType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; }

        public LicenseStatusBlockType Type { get; }
    }
}
