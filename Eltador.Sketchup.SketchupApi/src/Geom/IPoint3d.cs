namespace Eltador.Sketchup.SketchupApi.Geom
{
    /// <summary>
    /// A point of SketchUp's Geom module (named by the RubyImpl camera; no member is called).
    /// </summary>
    public interface IPoint3d
    {
    }
}
