/*
 * Reports the running Revit release as both an enum value and text.
 */
namespace App
{
    public interface IRevitInfo
    {
        RevitRelease RevitVersion { get; }
        string RevitVersionString { get; }
    }
    public enum RevitRelease
    {
        /// <summary>
        /// Zero marks an unmatched release; the later members count up from one.
        /// </summary>
        UNKNOWN = 0,
        REVIT2014,
        REVIT2015,
        REVIT2016,
        REVIT2017,
        REVIT2017_1,
        REVIT2018,
        REVIT2019
    }
}
