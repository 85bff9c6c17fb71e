/*
 * Wraps a Ruby layer folder and reads its visibility, child folders, own folder and layers through
 * a Ruby call each time a property is read. CreateLayerFolder turns a nil single-folder result
 * into null.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class LayerFolder : Entity, ILayerFolder
	{
		private static readonly RubyId IdVisible = "visible?";
		private static readonly string IdFolders = "folders";
		private static readonly string IdFolder = "folder";
		private static readonly string IdLayers = "layers";

		public LayerFolder(RubyValue value) : base(value)
		{
		}

		/// <summary>
		/// Maps Ruby nil to null, so callers never get a wrapper around nil.
		/// </summary>
		public static ILayerFolder CreateLayerFolder(RubyValue value)
		{
			if (value == RubyValue.Nil) return null;
			return new LayerFolder(value);
		}

		public bool IsVisible => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdVisible);

		/// <summary>
		/// Each element of the returned Ruby array becomes a LayerFolder directly, without the nil
		/// check that CreateLayerFolder adds.
		/// </summary>
		public ILayerFolder[] Folders =>
			Array.ConvertAll<RubyValue, ILayerFolder>(
				(RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolders), value => new LayerFolder(value));

		public ILayerFolder Folder => LayerFolder.CreateLayerFolder(
			RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolder));

		public ILayer[] Layers => Array.ConvertAll<RubyValue, ILayer>(
			(RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdLayers), value => new Layer(value));
	}
}
