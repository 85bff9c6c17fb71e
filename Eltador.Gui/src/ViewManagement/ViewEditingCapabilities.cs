/*
 * Decides whether the host application lets the camera and time of day be edited, by matching the
 * host name from a reader stored through Initialize against fixed name lists. Initialize must run
 * before either public property is read, because both checks read the stored reader.
 */
namespace Eltador.Gui.ViewManagement
{
    public static class ViewEditingCapabilities
    {
        /// <summary>
        /// Replaced on each Initialize call; every property read uses whichever reader was stored
        /// last.
        /// </summary>
        private static IHostVersionReader _hostVersionReader;
        public static void Initialize(IHostVersionReader hostVersionReader)
        {
            _hostVersionReader = hostVersionReader;
        }

        public static bool CanUpdateCamera { get { return IsHostAppCameraSupported; } }
        public static bool CanUpdateTimeOfDay { get { return IsHostAppTimeOfDaySupported; } }

        private static bool IsHostAppCameraSupported
        {
            get
            {
                // String switch matching is exact and case-sensitive, so "revit" returns false; a
                // null name reaches default and also returns false.
                switch (_hostVersionReader.HostName)
                {
                    case "SketchUp":
                    case "Revit":
                    case "Rhino":
                    case "ArchiCad":
                        return true;
                    default:
                        return false;
                }
            }
        }

        private static bool IsHostAppTimeOfDaySupported
        {
            get
            {
                // Same list as the camera check plus Sollavex, so there time of day can update
                // but the camera cannot.
                switch (_hostVersionReader.HostName)
                {
                    case "SketchUp":
                    case "Revit":
                    case "Rhino":
                    case "Sollavex":
                    case "ArchiCad":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
