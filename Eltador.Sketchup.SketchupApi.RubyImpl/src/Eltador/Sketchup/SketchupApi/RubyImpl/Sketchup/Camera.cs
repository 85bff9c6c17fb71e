/*
 * Wraps a Ruby camera, forwarding each property to a Ruby method on Value and converting points
 * and vectors to GlmSharp dvec3. Properties that only make sense for one projection first check
 * IsPerspective and throw InvalidOperationException on the wrong projection, so setting
 * IsPerspective changes which of them can be used. Set writes eye, direction and up together in a
 * single Ruby call.
 */
using System;
using System.Runtime.CompilerServices;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using IPoint3d = Eltador.Sketchup.SketchupApi.Geom.IPoint3d;
using IVector3d = Eltador.Sketchup.SketchupApi.Geom.IVector3d;
using Point3D = Eltador.Sketchup.SketchupApi.RubyImpl.Geom.Point3D;
using Vector3D = Eltador.Sketchup.SketchupApi.RubyImpl.Geom.Vector3D;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Camera : RubyInstance, ICamera
    {
        public Camera(RubyValue value) : base(value)
        {
        }

        /// <summary>
        /// CallerMemberName supplies the property that called this, so the exception message names
        /// it, for example "OrthographicHeight is only valid for an orthographic camera."
        /// </summary>
        private void VerifyIsOrthographic([CallerMemberName] string propertyName = "")
        {
            if (IsPerspective)
            {
                throw new InvalidOperationException($"{propertyName} is only valid for an orthographic camera.");
            }
        }

        private void VerifyIsPerspective([CallerMemberName] string propertyName = "")
        {
            if (!IsPerspective)
            {
                throw new InvalidOperationException($"{propertyName} is only valid for a perspective camera.");
            }
        }

        /// <inheritdoc cref="ICamera"/>
        public double AspectRatio
        {
            get
            {
                // Checked like Fov, so reading the aspect ratio of an orthographic camera throws
                // before Ruby is asked.
                VerifyIsPerspective();
                return (double) Do.rb_funcallv(Value, "aspect_ratio");
            }
        }

        /// <inheritdoc cref="ICamera"/>
        public bool IsPerspective
        {
            // Each read queries the Ruby camera again, so a change made from Ruby is seen at once;
            // every guarded access therefore costs two Ruby calls.
            get => (bool) Do.rb_funcallv(Value, "perspective?");
            set => Do.rb_funcallv(Value, "perspective=", (RubyValue) value);
        }

        /// <inheritdoc cref="ICamera"/>
        public bool IsTwoPoint => (bool) Do.rb_funcallv(Value, "is_2d?");

        /// <inheritdoc cref="ICamera"/>
        public double OrthographicHeight {
            get
            {
                VerifyIsOrthographic();
                return (double)Do.rb_funcallv(Value, "height");
            }
            set
            {
                VerifyIsOrthographic();
                Do.rb_funcallv(Value, "height=", (RubyValue) value);
            }
        }
        
        /// <inheritdoc cref="ICamera"/>
        public double Fov
        {
            get
            {
                VerifyIsPerspective();
                return (double) Do.rb_funcallv(Value, "fov");
            }
            set
            {
                VerifyIsPerspective();
                Do.rb_funcallv(Value, "fov=", (RubyValue) value);
            }
        }
        
        /// <inheritdoc cref="ICamera"/>
        public bool FovIsHeight => (bool) Do.rb_funcallv(Value, "fov_is_height?");

        /// <inheritdoc cref="ICamera"/>
        public dvec3 Eye => Point3D.ToDvec(Do.rb_funcallv(Value, "eye"));

        /// <inheritdoc cref="ICamera"/>
        public dvec3 Direction => Point3D.ToDvec(Do.rb_funcallv(Value, "direction"));

        /// <inheritdoc cref="ICamera"/>
        public dvec3 Up => Point3D.ToDvec(Do.rb_funcallv(Value, "up"));

        /// <inheritdoc cref="ICamera"/>
        public void Set(dvec3 eye, dvec3 direction, dvec3 up)
        {
            // The eye is converted as a Point3D and direction and up as Vector3D values, while the
            // readers above convert all three through Point3D.ToDvec.
            Do.rb_funcallv(Value, "set", Point3D.ToRuby(eye), Vector3D.ToRuby(direction), Vector3D.ToRuby(up));
        }
    }
}
