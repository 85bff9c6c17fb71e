namespace LicenseClient
{
    /// <summary>
    /// Provides the endpoints of the web standalone's pages.
    /// </summary>
    public class UrlProvider : IUrlSource, IAppSettings, IServiceBase
    {
        /// <inheritdoc />
        public ClientSettings SettingValueOne => UrlRegistry.BuildWebStandalone (this);
        /// <inheritdoc />
        public ClientSettings SettingValueTwo => UrlRegistry.BuildFeedback (this);
        /// <inheritdoc />
        public ClientSettings SettingValueThree => UrlRegistry.BuildPanorama (this);
        /// <inheritdoc />
        public ClientSettings SettingValueFour => UrlRegistry.BuildLegacyPanorama (this);
        /// <inheritdoc />
        public ClientSettings SettingValueFive => UrlRegistry.BuildVersioning (this);
        /// <inheritdoc />
        public ClientSettings SettingValueSix => UrlRegistry.BuildFirstSteps (this);
        /// <inheritdoc />
        public ClientSettings SettingValueSeven => UrlRegistry.BuildAsset (this);
        /// <inheritdoc />
        public ClientSettings SettingValueEight => UrlRegistry.BuildAccount (this);
        /// <inheritdoc />
        public ClientSettings SettingValueNine => UrlRegistry.BuildAssetInternal (this);
        /// <inheritdoc />
        public ClientSettings SettingValueTen => UrlRegistry.BuildLicense (this);
        /// <inheritdoc />
        public ClientSettings SettingValueEleven => UrlRegistry.BuildUserAccount (this);
        /// <inheritdoc />
        public ClientSettings SettingValueTwelve => UrlRegistry.BuildLanguageReport (this);
        /// <inheritdoc />
        public ClientSettings SettingValueThirteen => UrlRegistry.BuildClickTracking (this);
    }
}
