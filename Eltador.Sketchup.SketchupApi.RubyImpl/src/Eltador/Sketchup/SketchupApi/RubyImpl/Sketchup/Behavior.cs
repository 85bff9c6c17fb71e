/*
 * Reads and writes a component's behavior flags by calling Ruby getters and setters on Value, with
 * the two query method names held as RubyId values.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Behavior : Entity, IBehavior
    {
        private static readonly RubyId IdAlwaysFaceCamera = "always_face_camera?";
        private static readonly RubyId IdShadowsFaceSun = "shadows_face_sun?";

        public Behavior(RubyValue value) : base(value)
        {
        }

        /// <inheritdoc cref="IBehavior"/>
        public bool AlwaysFaceCamera
        {
            get => (bool) Do.rb_funcallv(Value, IdAlwaysFaceCamera);
            set => Do.rb_funcallv(Value, "always_face_camera=", (RubyValue) value);
        }

        /// <inheritdoc cref="IBehavior"/>
        public bool ShadowsFaceSun => (bool) Do.rb_funcallv(Value, IdShadowsFaceSun);

        /// <inheritdoc cref="IBehavior"/>
        public ScaleMask NoScaleMask
        {
            // The mask comes back from Ruby as an integer and is cast to the ScaleMask enum; the
            // setter sends the enum back as an int.
            get => (ScaleMask) (int) Do.rb_funcallv(Value, "no_scale_mask?");
            set => Do.rb_funcallv(Value, "no_scale_mask=", (RubyValue) (int) value);
        }
    }
}
