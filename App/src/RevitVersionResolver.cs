/*
 * Maps the host application's version number to a RevitRelease by finding the VersionNames entry
 * whose value matches it. A 2017 match is refined by checking whether Ellipse exposes a method
 * whose name comes from the embedded strings. A display string is also built from the version name
 * and build.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Reflection;

namespace App
{
    public class RevitVersionResolver : IRevitInfo
    {
        private readonly RevitRelease _revitVersion;
        private readonly string _revitVersionString;

        public RevitVersionResolver(UIControlledApplication application)
        {
            ControlledApplication controlledApplication = application.ControlledApplication;

            try
            {
                // When no entry matches, FirstOrDefault yields the default key instead of
                // throwing.
                _revitVersion = RevitVersions.VersionNames.FirstOrDefault(version => version.Value == controlledApplication.VersionNumber).Key;
                if (RevitVersion == RevitRelease.REVIT2017)
                {
                    // The presence of this method, found by reflection, is what separates
                    // REVIT2017 from REVIT2017_1.
                    if (typeof(Ellipse).GetMethod(EmbeddedStrings.GetString(3184)) is object)
                    {
                        _revitVersion = RevitRelease.REVIT2017_1;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is replaced by a plain Exception whose message embeds the version
                // number; the caught exception is not attached as its inner exception.
                throw new Exception(EmbeddedStrings.GetString(3207) + controlledApplication.VersionNumber + EmbeddedStrings.GetString(3238));
            }
            
            _revitVersionString = controlledApplication.VersionName + EmbeddedStrings.GetString(3277) + controlledApplication.VersionBuild;
        }

        public RevitRelease RevitVersion => _revitVersion;

        public string RevitVersionString => _revitVersionString;
    }
}
