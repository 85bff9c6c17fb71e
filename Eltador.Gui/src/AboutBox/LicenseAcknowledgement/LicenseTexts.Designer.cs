namespace Eltador.Gui.AboutBox.LicenseAcknowledgement
{
    /// <summary>
    /// The standard texts of the licences in <see cref="ComponentLicenseType"/> (LicenseTexts.resx).
    /// </summary>
    internal static class LicenseTexts
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        public static global::System.Resources.ResourceManager ResourceManager =>
            _resourceManager ??= new global::System.Resources.ResourceManager("Eltador.Gui.AboutBox.LicenseAcknowledgement.LicenseTexts", typeof(LicenseTexts).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Apache2 => ResourceManager.GetString("Apache2", Culture);

        public static string BSD3Clause => ResourceManager.GetString("BSD3Clause", Culture);

        public static string BoostSoftware => ResourceManager.GetString("BoostSoftware", Culture);

        public static string ISC => ResourceManager.GetString("ISC", Culture);

        public static string LGPLv21 => ResourceManager.GetString("LGPLv21", Culture);

        public static string MIT => ResourceManager.GetString("MIT", Culture);

        public static string MSPL => ResourceManager.GetString("MSPL", Culture);

        public static string MozillaPL2 => ResourceManager.GetString("MozillaPL2", Culture);

        public static string OFL => ResourceManager.GetString("OFL", Culture);

        public static string PublicDomain => ResourceManager.GetString("PublicDomain", Culture);

        public static string TheUnlicense => ResourceManager.GetString("TheUnlicense", Culture);

        public static string ZLIB => ResourceManager.GetString("ZLIB", Culture);
    }
}
