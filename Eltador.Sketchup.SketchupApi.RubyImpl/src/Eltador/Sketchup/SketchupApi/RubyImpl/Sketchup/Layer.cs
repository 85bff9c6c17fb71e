/*
 * Wraps a Ruby layer object and answers each property with a fresh Ruby method call on it. A
 * static constructor evaluates a small Ruby helper class once, IsLayerZero calls that helper, and
 * Folder is built through LayerFolder.CreateLayerFolder.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Layer : Entity, ILayer
	{
		private static readonly RubyId IdVisible = "visible?";
		private static readonly RubyId IdName = "name";
		private static readonly RubyId IdFolder = "folder";

		private static readonly RubyValue LayerHelperClass;

		private const string CheckLayerZeroName = "check_layer_zero";
		private static readonly RubyId CheckLayerZero = CheckLayerZeroName;

		static Layer()
		{
			// Defines Eltador::LayerHelperClass.check_layer_zero, which returns `layer <=> nil`,
			// or -1 if that comparison raises; rb_define_module then yields the Eltador module so
			// the class constant can be read back.
			RubyApi.Do.rb_eval_string(@"
module Eltador
	class LayerHelperClass
		def self.check_layer_zero(layer)
            begin
	            layer <=> nil
            rescue
                -1
            end
        end
	end
end
");
			var eltadorModule = RubyApi.Do.rb_define_module("Eltador");
			LayerHelperClass = RubyApi.Do.rb_const_get(eltadorModule, "LayerHelperClass");
		}

		public Layer(RubyValue value) : base(value)
		{
		}

		public bool IsVisible => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdVisible);

		/// <summary>
		/// True only when the helper returns 0; a comparison that raises gives -1 and so false.
		/// </summary>
		public bool IsLayerZero => ((int)RubyApi.rb_funcallv(RubyApi.Do, LayerHelperClass, CheckLayerZero, Value)) == 0;

		public string Name => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, IdName);
		/// <summary>
		/// When Sketchup.VersionNumber is below 2100000000, no Ruby call is made and null is
		/// returned; otherwise a nil folder also becomes null.
		/// </summary>
		public ILayerFolder Folder => Sketchup.VersionNumber < 2100000000 
			? null 
			: LayerFolder.CreateLayerFolder(RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolder));

	}
}
