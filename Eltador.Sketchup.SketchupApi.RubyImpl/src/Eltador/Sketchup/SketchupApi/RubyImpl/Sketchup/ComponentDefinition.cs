/*
 * Wraps a Ruby component definition. Each member calls the matching Ruby method on Value through
 * rb_funcallv and converts or wraps the result. Frequently used method names are cached as RubyId
 * fields; the rest are passed as strings.
 */
using System;

using GlmSharp;

using Eltador.Ruby;

using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	class ComponentDefinition : DrawingElement, IComponentDefinition
	{
		public ComponentDefinition(RubyValue value)
			: base(value)
		{
		}

		private static readonly RubyId IdName = "name";
		public string Name
		{
			// The RubyValue result is converted to string implicitly.
			get { return RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdName); }
			set { RubyApi.rb_funcallv(RubyApi.Do, this.Value, "name=", value); }
		}

		private static readonly RubyId IdEntities = "entities";
		public IEntities Entities
		{
			get { return new Entities(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdEntities)); }
		}

		private static readonly RubyId IdBehavior = "behavior";
		public IBehavior Behavior
		{
			get { return new Behavior(RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdBehavior)); }
		}

		private static readonly RubyId IdPath = "path";
		public string Path
		{
			get
			{
				var value = RubyApi.rb_funcallv(RubyApi.Do, this.Value, IdPath);

				// Ruby's path returns false when the definition has no file path, and that case is
				// mapped to null.
				if (value == RubyValue.False) return null;

				return value;
			}
		}

		public IComponentInstance[] GetInstances()
		{
			// Each returned instance is wrapped in a new ComponentInstance. An empty Ruby array
			// gives an empty .NET array.
			var instanceValues = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, this.Value, "instances");
			return Array.ConvertAll(instanceValues, x => (IComponentInstance)new ComponentInstance(x));
		}

		public void SaveAs(string filePath)
		{
			// The Ruby result is cast to bool. A false result becomes a plain Exception.
			bool success = (bool) RubyApi.rb_funcallv(RubyApi.Do, this.Value, "save_as", filePath);
			if(!success) throw new Exception("Could not save component");
		}
	}
}
