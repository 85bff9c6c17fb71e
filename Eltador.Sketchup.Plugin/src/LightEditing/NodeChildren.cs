/*
 * Pairs a SketchUp entity with an entity collection, exposing the two tuple items as the read-only
 * Node and Children properties.
 */
using System;

namespace LightEditing
{
	public class NodeChildren : Tuple<SketchupEntity, IEntityCollection>
	{
		public SketchupEntity Node { get { return this.Item1; } }
		public IEntityCollection Children { get { return this.Item2; } }

		public NodeChildren(SketchupEntity node, IEntityCollection children) : base(node, children)
		{
		}
	}
}
