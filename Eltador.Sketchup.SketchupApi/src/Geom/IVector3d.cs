namespace Eltador.Sketchup.SketchupApi.Geom
{
    /// <summary>
    /// A vector of SketchUp's Geom module (named by the RubyImpl camera; no member is called).
    /// </summary>
    public interface IVector3d
    {
    }
}
