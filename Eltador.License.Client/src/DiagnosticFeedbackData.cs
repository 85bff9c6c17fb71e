/*
 * Holds the string fields of a diagnostic feedback report on top of MinimalFeedbackData, grouped
 * into license, version and hardware details plus user and machine identity. FeedbackUploader
 * sends it as the JSON body when it creates a feedback request.
 */
using Eltador.Feedback;

namespace LicenseClient
{
    public class DiagnosticFeedbackData : MinimalFeedbackData
    {
        public string RendererVersion { get; set; }

        public string CustomerName { get; set; }

        public string Message { get; set; }

        #region License
        public string LicenseFeatureSet { get; set; }

        public string LicenseError { get; set; }

        public string LicenseInfo { get; set; }

        public string LicenseType { get; set; }

        /// <summary>
        /// The seat count is kept as text rather than a number, like every other field here except
        /// OtherLicenseIds.
        /// </summary>
        public string LicenseSeatCount { get; set; }
        #endregion

        #region Version
        public string VersionBuildDate { get; set; }
        #endregion

        #region Hardware
        public string DefaultGpu { get; set; }

        public string GpuInfo { get; set; }

        public string CpuInfo { get; set; }

        public string MemoryInfo { get; set; }

        public string OsVersion { get; set; }
        #endregion

        public string UserName { get; set; }

        public string Machine { get; set; }

        public string ProgramVersion { get; set; }

        public string Language { get; set; }

        public string MachineFingerprint { get; set; }

        public string LicenseKeyLocation { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// This is the only array field, and it has no initializer, so it stays null unless set.
        /// </summary>
        public string[] OtherLicenseIds { get; set; }

        public string RendererErrorCode { get; set; }
    }
}
