/*
 * Base wrapper for Ruby drawing elements. It answers visibility, layer, material, bounding box and
 * placement queries by calling Ruby methods on Value. It builds IsTopLevel and Host from the
 * element's parent and model.
 */
using System;

using GlmSharp;
using Eltador.Ruby;

using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	class DrawingElement : Entity, IDrawingElement
	{
		public DrawingElement(RubyValue value)
			: base(value)
		{
		}

		private static readonly RubyId IdVisible = "visible?";
		public bool IsVisible
		{
			get { return (bool)RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdVisible); }
		}

		/// <summary>
		/// An element is top level when its Ruby parent is the model object itself rather than a
		/// component definition.
		/// </summary>
		public bool IsTopLevel
		{
			get
			{
				RubyValue parent = RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdParent);
				return parent == RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdModel);
			}
		}

		private static readonly RubyId IdLayer = "layer";
		public ILayer Layer
		{
			get { return new Layer(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdLayer)); }
		}

		private static readonly RubyId IdMaterial = "material";
		public IMaterial Material
		{
			// Material.CreateMaterial decides how the Ruby material value becomes an IMaterial.
			get { return RubyImpl.Sketchup.Material.CreateMaterial(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdMaterial)); }
		}

		private static readonly RubyId IdParent = "parent";
		private static readonly RubyId IdModel = "model";

		/// <summary>
		/// Reads the Ruby bounding box once, then converts its min and max corners to dvec3 and
		/// returns them as a pair.
		/// </summary>
		public Tuple<dvec3, dvec3> Bounds
		{
			get
			{
				var bounds = RubyApi.rb_funcallv(RubyApi.Do, this.Value, "bounds");
				var min = Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, bounds, "min"));
				var max = Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, bounds, "max"));

				return Tuple.Create(min, max);
			}
		}

		/// <summary>
		/// Returns the entities collection of the element's parent, which is the collection that
		/// contains the element.
		/// </summary>
		public IEntities Host
		{
			get
			{
				RubyValue parent = RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdParent);
				return new Entities(RubyApi.rb_funcallv(RubyApi.Do, parent, "entities"));
			}
		}
	}
}
