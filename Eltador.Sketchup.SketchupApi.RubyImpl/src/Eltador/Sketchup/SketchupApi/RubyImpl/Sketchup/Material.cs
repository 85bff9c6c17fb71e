/*
 * Wraps a Ruby material and forwards each property read or write to a Ruby method on it.
 * CreateMaterial is the entry point: it maps nil to null, returns a DeletedMaterial for a material
 * that reports itself deleted, and otherwise returns a live Material. DeletedMaterial keeps the
 * IMaterial shape but throws ObjectDisposedException from every member, so a deleted material
 * fails in C# without any Ruby call on it.
 */
using System;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Material : Entity, IMaterial
	{
		private static readonly RubyValue ColorClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Color");

		/// <summary>
		/// Each IMaterial member throws ObjectDisposedException named with ToString(); only members
		/// inherited from DeletedEntity, such as IsDeleted, remain usable.
		/// </summary>
		class DeletedMaterial : DeletedEntity, IMaterial
		{
			public DeletedMaterial(RubyValue value) : base(value)
			{
			}

			public double Alpha
			{
				get { throw new ObjectDisposedException(ToString()); }
				set { throw new ObjectDisposedException(ToString()); }
			}

			public gvec4<byte> Color
			{
				get { throw new ObjectDisposedException(ToString()); }
				set { throw new ObjectDisposedException(ToString()); }
			}

			public MaterialType MaterialType
			{
				get { throw new ObjectDisposedException(ToString()); }
			}

			public ColorizeType ColorizeType
			{
				get { throw new ObjectDisposedException(ToString()); }
				set { throw new ObjectDisposedException(ToString()); }
			}

			public double[] ColorizeDeltas
			{
				get { throw new ObjectDisposedException(ToString()); }
			}

			public string Name => throw new ObjectDisposedException(ToString());

			public string DisplayName => throw new ObjectDisposedException(ToString());

			public ITexture Texture => throw new ObjectDisposedException(ToString());

			public bool UsesAlpha => throw new ObjectDisposedException(ToString());

			public void SetTexture(string filename)
			{
				throw new ObjectDisposedException(ToString());
			}
		}

		/// <summary>
		/// Private, so code outside this class can obtain wrappers only through CreateMaterial and
		/// its deleted check.
		/// </summary>
		Material(RubyValue value) : base(value)
		{
		}

		public double Alpha
		{
			get => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "alpha");           
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "alpha=", value);
		}

		public gvec4<byte> Color
		{
			// The type is fully qualified because, inside this class, the name Color refers to the
			// property itself.
			get => global::Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup.Color.ToGlm(RubyApi.rb_funcallv(RubyApi.Do, Value, "color"));
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "color=", global::Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup.Color.ToRuby(value));
		}

		/// <summary>
		/// The Ruby integer is cast straight to the enum, so the enum's numeric values must match
		/// the ones the host returns.
		/// </summary>
		public MaterialType MaterialType => (MaterialType)(int)RubyApi.rb_funcallv(RubyApi.Do, Value, "materialType");

		public ColorizeType ColorizeType
		{
			get => (ColorizeType)(int)RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_type");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_type=", (int)value);
		}

		public double[] ColorizeDeltas => 
			((RubyValue[]) RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_deltas")).Select(x => (double)x).ToArray();

		public string Name => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "name");

		public string DisplayName => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "display_name");

		public ITexture Texture => global::Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup.Texture.Create(RubyApi.rb_funcallv(RubyApi.Do, Value, "texture"));

		public bool UsesAlpha => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_alpha?");

		public void SetTexture(string filename)
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "texture=", filename);
		}

		/// <summary>
		/// A DeletedMaterial is built first only to read IsDeleted; if the material is live, it is
		/// discarded and a Material is returned instead.
		/// </summary>
		public static IMaterial CreateMaterial(RubyValue value)
		{
			if (value == RubyValue.Nil) return null;
			var deletedMaterial = new DeletedMaterial(value);
			if (deletedMaterial.IsDeleted) return deletedMaterial;
			return new Material(value);
		}
	}
}
