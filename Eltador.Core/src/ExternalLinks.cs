/*
 * Builds product web links that carry tracking query parameters. BuildLink joins base, path and
 * "?utm_source=product&utm_medium=" with the medium value. Culture-specific links also insert the
 * culture name as a path segment and add a campaign parameter. The Uri properties with
 * initializers are built once at type initialization, while the string properties and
 * expression-bodied Uri properties rebuild on every access.
 */
using JetBrains.Annotations;
using System;
using System.Globalization;

namespace Eltador
{
    public static class ExternalLinks
    {
        [NotNull]
        public static string WebsiteDisplayName => "www.vendor.example";

        /// <summary>
        /// new Uri throws on a malformed string, and here that failure would happen during type
        /// initialization.
        /// </summary>
        public static Uri WebsiteUrl { get; }           = new Uri(LinkToEltador(string.Empty, Medium.About)); // Only with medium

        public static Uri DownloadAreaUrl { get; }      = new Uri(LinkToEltador("downloads/", Medium.About));

        /// <summary>
        /// The four store links share the "pricing/" path and differ only in the medium value.
        /// </summary>
        public static string EltadorStoreToolbar(CultureInfo language) =>
            CultureSpecificLinkToEltador(language, "pricing/", Medium.StoreToolbar);

        public static string EltadorStoreAbout(CultureInfo language) =>
            CultureSpecificLinkToEltador(language, "pricing/", Medium.About);

        public static string EltadorStoreTrial(CultureInfo language) =>
            CultureSpecificLinkToEltador(language, "pricing/", Medium.Trial);

        public static string EltadorStoreLicensingOverlay(CultureInfo language) =>
            CultureSpecificLinkToEltador(language, "pricing/", Medium.LicensingOverlay);

        [NotNull]
        public static string TrialSurvey => "https://de.surveymonkey.com/r/BM6QCMY";

        [NotNull]
        public static string HelpSkybox =>
            LinkToEltadorKnowledgeBase("blog/knowledgebase/skybox-as-a-background/", Medium.Skybox);

        [NotNull]
        public static string HelpMultiGpu =>
            LinkToEltadorKnowledgeBase("blog/knowledgebase/multi-gpu-issues/", Medium.Help);

        [NotNull]
        public static string HelpTroubleshooting =>
            LinkToEltador("troubleshooting/", Medium.Help);

        [NotNull]
        public static string HelpRecommendedGraphicsDrivers =>
            LinkToEltadorKnowledgeBase("blog/knowledgebase/recommended-graphic-drivers/", Medium.Help);

        [NotNull]
        public static string FeedbackHelpCenter =>
            LinkToEltadorSupport("hc/en-us", Medium.Feedback);

        [NotNull]
        public static string LicensingSettingsHelpCenter =>
            LinkToEltadorSupport("hc/en-us", Medium.LicensingSettings);

        /// <summary>
        /// Creates a new Uri on each access from the string property.
        /// </summary>
        public static Uri LicensingSettingsHelpCenterUrl => new Uri(LicensingSettingsHelpCenter);

        [NotNull]
        public static string AccountSettingsHelpCenter =>
            LinkToEltadorSupport("hc/en-us", Medium.AccountSettings);

        public static Uri AccountSettingsHelpCenterUrl => new Uri(AccountSettingsHelpCenter);

        /// <summary>
        /// The fragment comes after the path but before the appended query, so the resulting string
        /// places the query after the fragment.
        /// </summary>
        public static Uri LicensingSettingsCoreFeatures => new Uri(LinkToEltador("community/blog/knowledgebase/activate_license/#seats_occupied", Medium.LicensingSettings));

        [NotNull]
        private static string LinkToEltadorKnowledgeBase(string path, Medium medium) =>
            BuildLink("https://learn.vendor.example/", path, medium);

        [NotNull]
        private static string LinkToEltadorSupport(string path, Medium medium) =>
            BuildLink("https://support.vendor.example/", path, medium);

        [NotNull]
        private static string LinkToEltador(string path, Medium medium) =>
            BuildLink("https://vendor.example/", path, medium);

        /// <summary>
        /// No separators are added, so path must not start with a slash, and a path containing a
        /// query would end up with a second "?".
        /// </summary>
        private static string BuildLink(string baseUrl, string path, Medium medium) =>
            baseUrl + path + "?utm_source=product&utm_medium=" + medium.Value;

        /// <summary>
        /// The culture is interpolated through CultureInfo.ToString, which gives its name, for
        /// example "de-DE". The invariant culture gives an empty name and therefore a double slash.
        /// </summary>
        private static string CultureSpecificLinkToEltador(CultureInfo language, string path, Medium medium) =>
            $"https://vendor.example/{language}/{path}?utm_source=product&utm_medium={medium.Value}&utm_campaign=windows";

        /// <summary>
        /// The private constructor limits media to the static instances below, so a link can carry
        /// only one of these fixed values.
        /// </summary>
        private class Medium
        {
            private Medium(string value)
            {
                Value = value;
            }

            public string Value { get; }

            public static Medium Help { get; } = new Medium("help");

            public static Medium Skybox { get; } = new Medium("skybox");

            public static Medium About { get; } = new Medium("about");

            public static Medium StoreToolbar { get; } = new Medium("storetoolbar");

            public static Medium Trial { get; } = new Medium("trial");

            public static Medium AccountSettings { get; } = new Medium("account-settings");

            public static Medium LicensingSettings { get; } = new Medium("licensing-settings");

            public static Medium LicensingOverlay { get; } = new Medium("licensing-overlay");

            public static Medium Feedback { get; } = new Medium("feedback");
        }
    }
}
