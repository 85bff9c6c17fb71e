/*
 * Adds the site-context services to an Autofac builder; call it before the container is built.
 */
using Autofac;
using Eltador.SiteContext.Elevation;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.OpenStreetMap;
using Eltador.SiteContext.ModelLocation;

namespace Eltador.SiteContext;
public static class Bootstrapper
{
    public static void RegisterSiteContextTypes(this ContainerBuilder builder)
    {
        // Registered only under its concrete type, so it resolves by that type, with a new
        // instance each time.
        builder.RegisterType<IPGeoloactionClient>();
        builder.RegisterType<GeocodingClient>().As<IGeocodingClient>();
        builder.RegisterType<AsciiElevationGridParser>();
        // One instance shared per container.
        builder.RegisterType<GmrtElevationProvider>().As<IElevationProvider>().SingleInstance();
        builder.RegisterType<InstancedSiteContextProvider>().As<ISiteContextProvider>().SingleInstance();
    }
}
