/*
 * Reports the Revit version. The value is fixed when the object is constructed, and
 * GetRevitVersion returns REVIT2021 without inspecting the running application.
 */
namespace Eltador.Revit.Plugin
{
    public class RevitVersionInformation : IRevitVersionInformation
    {
        #region Properties

        public RevitVersion RevitVersion { get; }

        #endregion
        #region Construction

        public RevitVersionInformation()
        {
            RevitVersion = GetRevitVersion();
        }

        #endregion
        #region Revit version check

        private static RevitVersion GetRevitVersion()
        {
            return RevitVersion.REVIT2021;
        }

        #endregion
    }
}
