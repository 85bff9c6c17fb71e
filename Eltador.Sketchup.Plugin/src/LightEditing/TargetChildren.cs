/*
 * Pairs an ElementId with an entity collection, exposing the two tuple items as the read-only
 * Target and Children properties.
 */
using System;

namespace LightEditing
{
	public class TargetChildren : Tuple<ElementId, IEntityCollection>
	{
		public ElementId Target { get { return this.Item1; } }
		public IEntityCollection Children { get { return this.Item2; } }

		public TargetChildren(ElementId target, IEntityCollection children) : base(target, children)
		{
		}
	}
}
