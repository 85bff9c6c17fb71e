/*
 * Keeps fifteen URL sets, each filled once during type initialization with production, staging and
 * development strings looked up from StringTable by index. Matching static properties expose the
 * sets. Each Build extension method passes one set to an IServiceBase's CreateEndpoint and returns
 * the resulting ClientSettings, so any service can get a page endpoint without holding the strings
 * itself. Nothing here picks one of the three environments; that choice is left to CreateEndpoint.
 * Each StringTable lookup runs once per process, not on every Build call.
 */
namespace LicenseClient
{
    /// <summary>
    /// Holds the URL sets of the web standalone's pages and builds endpoints from them.
    /// </summary>
    public static class UrlRegistry
    {
        /// <summary>
        /// These static readonly fields are set in the order they are written, the first time
        /// UrlRegistry is used. If any GetString call throws there, the runtime reports it as a
        /// TypeInitializationException, and every later use of the class fails the same way.
        /// </summary>
        private static readonly UrlSet webStandalone = new UrlSet { Production = StringTable.GetString (2694), Staging = StringTable.GetString (2763), Development = StringTable.GetString (2840) };
        private static readonly UrlSet versioning = new UrlSet { Production = StringTable.GetString (2897), Staging = StringTable.GetString (2958), Development = StringTable.GetString (3027) };
        private static readonly UrlSet panorama = new UrlSet { Production = StringTable.GetString (3076), Staging = StringTable.GetString (3137), Development = StringTable.GetString (3206) };
        private static readonly UrlSet feedback = new UrlSet { Production = StringTable.GetString (3255), Staging = StringTable.GetString (3316), Development = StringTable.GetString (3385) };
        private static readonly UrlSet asset = new UrlSet { Production = StringTable.GetString (3434), Staging = StringTable.GetString (3495), Development = StringTable.GetString (3564) };
        /// <summary>
        /// Staging and Development pass the same table index, 3674, so both environments get the
        /// same entry and only Production differs.
        /// </summary>
        private static readonly UrlSet account = new UrlSet { Production = StringTable.GetString (3613), Staging = StringTable.GetString (3674), Development = StringTable.GetString (3674) };
        /// <summary>
        /// All three environments read index 3743, so this set comes out the same whichever
        /// environment CreateEndpoint uses.
        /// </summary>
        private static readonly UrlSet firstSteps = new UrlSet { Production = StringTable.GetString (3743), Staging = StringTable.GetString (3743), Development = StringTable.GetString (3743) };
        private static readonly UrlSet assetInternal = new UrlSet { Production = StringTable.GetString (3804), Staging = StringTable.GetString (3887), Development = StringTable.GetString (3978) };
        private static readonly UrlSet assetEditing = new UrlSet { Production = StringTable.GetString (4027), Staging = StringTable.GetString (4108), Development = StringTable.GetString (4197) };
        private static readonly UrlSet assetAuthoring = new UrlSet { Production = StringTable.GetString (4246), Staging = StringTable.GetString (4331), Development = StringTable.GetString (4424) };
        private static readonly UrlSet license = new UrlSet { Production = StringTable.GetString (4473), Staging = StringTable.GetString (4536), Development = StringTable.GetString (4607) };
        /// <summary>
        /// As with account, Staging and Development share one index (4707) here, and Production has
        /// its own.
        /// </summary>
        private static readonly UrlSet userAccount = new UrlSet { Production = StringTable.GetString (4656), Staging = StringTable.GetString (4707), Development = StringTable.GetString (4707) };
        /// <summary>
        /// Like firstSteps, every environment reads the single index 4774.
        /// </summary>
        private static readonly UrlSet legacyPanorama = new UrlSet { Production = StringTable.GetString (4774), Staging = StringTable.GetString (4774), Development = StringTable.GetString (4774) };
        /// <summary>
        /// Staging and Development both read 4894, so only Production differs.
        /// </summary>
        private static readonly UrlSet languageReport = new UrlSet { Production = StringTable.GetString (4831), Staging = StringTable.GetString (4894), Development = StringTable.GetString (4894) };
        /// <summary>
        /// Staging and Development both read 5048, so only Production differs.
        /// </summary>
        private static readonly UrlSet clickTracking = new UrlSet { Production = StringTable.GetString (4965), Staging = StringTable.GetString (5048), Development = StringTable.GetString (5048) };

        /// <summary>
        /// Each getter returns its readonly field. Because the field cannot be reassigned after
        /// initialization, every call hands back the same set object.
        /// </summary>
        public static UrlSet WebStandalone => webStandalone;
        public static UrlSet Versioning => versioning;
        public static UrlSet Panorama => panorama;
        public static UrlSet Feedback => feedback;
        public static UrlSet Asset => asset;
        public static UrlSet Account => account;
        public static UrlSet FirstSteps => firstSteps;
        public static UrlSet AssetInternal => assetInternal;
        public static UrlSet AssetEditing => assetEditing;
        public static UrlSet AssetAuthoring => assetAuthoring;
        public static UrlSet License => license;
        public static UrlSet UserAccount => userAccount;
        public static UrlSet LegacyPanorama => legacyPanorama;
        public static UrlSet LanguageReport => languageReport;
        public static UrlSet ClickTracking => clickTracking;

        /// <summary>
        /// These are extension methods on IServiceBase. For example, calling service.BuildLicense()
        /// is exactly service.CreateEndpoint(License), so each call produces a fresh ClientSettings
        /// from the shared set.
        /// </summary>
        public static ClientSettings BuildWebStandalone (this IServiceBase service) => service.CreateEndpoint (WebStandalone);
        public static ClientSettings BuildFeedback (this IServiceBase service) => service.CreateEndpoint (Feedback);
        public static ClientSettings BuildPanorama (this IServiceBase service) => service.CreateEndpoint (Panorama);
        public static ClientSettings BuildLegacyPanorama (this IServiceBase service) => service.CreateEndpoint (LegacyPanorama);
        public static ClientSettings BuildVersioning (this IServiceBase service) => service.CreateEndpoint (Versioning);
        public static ClientSettings BuildFirstSteps (this IServiceBase service) => service.CreateEndpoint (FirstSteps);
        public static ClientSettings BuildAsset (this IServiceBase service) => service.CreateEndpoint (Asset);
        public static ClientSettings BuildAccount (this IServiceBase service) => service.CreateEndpoint (Account);
        public static ClientSettings BuildAssetInternal (this IServiceBase service) => service.CreateEndpoint (AssetInternal);
        public static ClientSettings BuildLicense (this IServiceBase service) => service.CreateEndpoint (License);
        public static ClientSettings BuildUserAccount (this IServiceBase service) => service.CreateEndpoint (UserAccount);
        public static ClientSettings BuildLanguageReport (this IServiceBase service) => service.CreateEndpoint (LanguageReport);
        public static ClientSettings BuildClickTracking (this IServiceBase service) => service.CreateEndpoint (ClickTracking);
        /// <summary>
        /// The asset editing and asset authoring builders follow the same single-call pattern.
        /// Their place after the others does not change how they behave.
        /// </summary>
        public static ClientSettings BuildAssetEditing (this IServiceBase service) => service.CreateEndpoint (AssetEditing);
        public static ClientSettings BuildAssetAuthoring (this IServiceBase service) => service.CreateEndpoint (AssetAuthoring);
    }
}
