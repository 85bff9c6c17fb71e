/*
 * Reports build details of the running Rhino install. The build stamp is the first line of a file
 * in the install's binaries folder. The version text formats the executable version, service
 * release and full version into one string.
 */
namespace ClippingPlanes
{
    using System.IO;

    public class RhinoVersionInfo : RhinoInfoBase
    {
        private readonly InstallPaths uisettings;
        public RhinoVersionInfo(InstallPaths installPaths)
        {
            this.uisettings = installPaths;
        }
        public string ReleaseFileName
            => Strings.Get(2473);


        public string ReadBuildStamp()
        {
            try
            {
                using (StreamReader sr
                    = new StreamReader(Path.Combine(this.uisettings.PathToBinaries,
                        Strings.Get(2832))))
                {
                    return sr.ReadLine();
                }
            }
            catch
            {
                // Any failure, such as a missing or unreadable file, returns a fixed fallback
                // string instead of throwing.
                return Strings.Get(2855);
            }
        }

        public string FormatVersion()
            => string.Format(Strings.Get(2948),
                Rhino.RhinoApp.ExeVersion, Rhino.RhinoApp.ExeServiceRelease, Rhino.RhinoApp.Version);
    }
}
