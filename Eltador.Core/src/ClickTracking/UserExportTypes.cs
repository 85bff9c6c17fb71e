namespace Eltador.ClickTracking
{
    /// <summary>
    /// User exports for E2C Tracking
    /// </summary>
    public enum UserExportTypes
    {
        /// <summary>
        /// Values come from position, so inserting or reordering renumbers later members.
        /// </summary>
        SingleRendering,
        BatchRendering,
        PanoramaBatchRendering,
        Panorama,
        Video,
        ExeStandalone,
        WebStandalone
    }
}
