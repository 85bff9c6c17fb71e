/*
 * Determines which Revit release is running and exposes it, along with a display string, through
 * IRevitVersionInfo. The constructor maps the application's version number to a release level
 * through LabelLookup. A reflection probe on Ellipse then promotes a Version4 result to Version5.
 * A failure during that mapping surfaces as NotSupportedException.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MaterialConversion
{
    public class RevitVersionGuard : IRevitVersionInfo
    {
        #region Attributes

        private readonly RevitReleaseLevel revitVersion;

        private readonly string revitVersionString;

        #endregion Attributes

        #region Constructors

        public RevitVersionGuard(UIControlledApplication application)
        {
            var controlledApplication = application.ControlledApplication;
            try
            {
                // Takes the first label pair whose Value equals the reported version number and
                // keeps its Key.
                revitVersion = LabelLookup.Labels
                    .FirstOrDefault(pair => pair.Value == controlledApplication.VersionNumber).Key;

                // RevitVersion reads the field that was just assigned, so this check sees the
                // lookup result.
                if (RevitVersion == RevitReleaseLevel.Version4 && HasEllipseMethod())
                    revitVersion = RevitReleaseLevel.Version5;
            }
            catch (Exception)
            {
                // The original exception is dropped; the message is the localized
                // unsupported-version text with the reported version number filled in.
                throw new NotSupportedException(string.Format(Eltador.Localization.Revit.StartupError_UnsupportedVersion_Body,
                    controlledApplication.VersionNumber));
            }

            // This is built outside the try block, so a failure here is not turned into
            // NotSupportedException.
            revitVersionString = controlledApplication.VersionName + StringResources.ReadString(2147) + controlledApplication.VersionBuild;
        }

        #endregion Constructors

        #region Properties

        public RevitReleaseLevel RevitVersion => revitVersion;

        public string RevitVersionString => revitVersionString;

        #endregion Properties

        #region Helpers

        private bool HasEllipseMethod()
        {
            // True only when Ellipse exposes a public method with the resource-provided name;
            // otherwise GetMethod returns null.
            return typeof(Ellipse).GetMethod(StringResources.ReadString(2150)) != null;
        }

        #endregion Helpers
    }
}
