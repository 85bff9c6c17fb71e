using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using Xunit;

namespace Eltador.Sollavex.Plugin.Tests;

public class CameraTests
{
    [Fact]
    public void PerspectiveCameraWithAnotherFieldOfViewIsNotEqual()
    {
        // The same pose, zoomed in: the view plane of 200 at 100 (90 degrees) narrowed to 100 at 100.
        var camera = new SollavexCamera(dvec3.Zero, dvec3.UnitY, dvec3.UnitZ, new dvec2(200, 150), 100);
        var zoomed = new SollavexCamera(dvec3.Zero, dvec3.UnitY, dvec3.UnitZ, new dvec2(100, 75), 100);

        Assert.False(camera.ApproximatelyEqual(zoomed));
    }
}
