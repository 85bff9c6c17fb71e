/*
 * Carries the body of the first feedback step: FeedbackClient.UploadMetaDataAsync posts it, and
 * the returned OngoingFeedbackRequest supplies the upload address and id for the file upload and
 * the finish call. It adds the message, license, machine and renderer details to the fields of
 * MinimalFeedbackData.
 */
namespace Eltador.Feedback.Client
{
    /// <summary>
    /// What a feedback request tells the service besides the attached files: the message, the license and the machine.
    /// Every scalar travels as a string.
    /// </summary>
    public class FeedbackData : MinimalFeedbackData
    {
        public string RendererVersion { get; set; }

        public string CustomerName { get; set; }

        public string Message { get; set; }

        public string LicenseFeatureSet { get; set; }

        public string LicenseError { get; set; }

        public string LicenseInfo { get; set; }

        public string LicenseType { get; set; }

        /// <summary>
        /// Counts and dates are kept as strings, so callers format them before the upload.
        /// </summary>
        public string LicenseSeatCount { get; set; }

        public string VersionBuildDate { get; set; }

        public string DefaultGpu { get; set; }

        public string GpuInfo { get; set; }

        public string CpuInfo { get; set; }

        public string MemoryInfo { get; set; }

        public string OsVersion { get; set; }

        public string UserName { get; set; }

        public string Machine { get; set; }

        public string ProgramVersion { get; set; }

        public string Language { get; set; }

        public string MachineFingerprint { get; set; }

        public string LicenseKeyLocation { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// This is the only collection member.
        /// </summary>
        public string[] OtherLicenseIds { get; set; }

        public string RendererErrorCode { get; set; }
    }
}
