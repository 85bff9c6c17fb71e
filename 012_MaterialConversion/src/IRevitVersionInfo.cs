// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Provides information about the running Revit version.
    /// </summary>
    public interface IRevitVersionInfo
    {
        /// <summary>
        ///     Returns the Revit version.
        /// </summary>
        RevitReleaseLevel RevitVersion { get; }

        /// <summary>
        ///     Returns an identification string of the Revit version for display purposes.
        /// </summary>
        string RevitVersionString { get; }
    }
}
