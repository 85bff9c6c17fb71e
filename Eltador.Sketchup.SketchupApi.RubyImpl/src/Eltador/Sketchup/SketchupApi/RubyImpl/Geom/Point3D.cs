/*
 * Converts between GlmSharp dvec3 values and Ruby Geom::Point3d objects: ToRuby calls Point3d.new
 * with x, y and z, and ToDvec reads the first three elements of the value's to_a array.
 */
using GlmSharp;
using Eltador.Ruby;
using Api = Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom
{

  // ReSharper disable once InconsistentNaming
  internal static class Point3D
  {

    #region Variables
    private static readonly RubyId IdToArray = ( RubyId ) "to_a";

    private static readonly RubyValue ThisClass =
      Api.Do.rb_const_get(Api.Do.rb_const_get(Api.Object, ( RubyId ) "Geom"), ( RubyId ) "Point3d");
    #endregion

    #region Public Methods
    public static RubyValue ToRuby(dvec3 point)
    {
      return Api.rb_funcallv(Api.Do, ThisClass, ( RubyId ) "new", ( RubyValue ) point.x, ( RubyValue ) point.y,
        ( RubyValue ) point.z);
    }

    public static dvec3 ToDvec(RubyValue value)
    {
      // Any Ruby value whose to_a yields at least three numbers converts, and extra elements are
      // ignored.
      var array = ( RubyValue[] ) Api.rb_funcallv(Api.Do, value, IdToArray);

      return new dvec3(( double ) array[0], ( double ) array[1], ( double ) array[2]);
    }
    #endregion

  }

}
