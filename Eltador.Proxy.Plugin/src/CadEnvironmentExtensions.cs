using Eltador.Cad;

namespace Eltador.Proxy.Plugin
{
    /// <summary>
    /// The host name and version the plug-in logs and decides by, read from the CAD contract: the
    /// name is the spelling the plug-in's callers compare with ("Revit", "ArchiCad", "SketchUp",
    /// "Rhino", "Sollavex"), the version the brand name followed by the host's version.
    /// </summary>
    public static class CadEnvironmentExtensions
    {
        extension(ICadEnvironment environment)
        {
            public string HostName => environment.HostCad switch
            {
                HostCad.Archicad => "ArchiCad",
                HostCad.Revit => "Revit",
                HostCad.Rhino => "Rhino",
                HostCad.Sketchup => "SketchUp",
                HostCad.Sollavex => "Sollavex",
                _ => environment.HostCad.ToString()
            };

            public string HostVersion => environment.HostBrandName + " " + environment.CadVersionInformation?.ToInformationalString();
        }
    }
}
