/*
 * Names a place in the exported world as an immutable chain of instance ids, linked from leaf to
 * root through Parent. It converts to and from TreePath, whose array runs from root to leaf.
 * Equality and hashing compare the whole chain, while InstanceIdComparer compares only the leaf
 * id.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public sealed class EntityPath : IEquatable<EntityPath>
{
	public static IEqualityComparer<EntityPath> InstanceIdComparer { get; } = new InstanceIdEqualityComparer();

	public EntityPath(ExportId instanceId, EntityPath parent)
	{
		InstanceId = instanceId;
		Parent = parent;
	}

	public EntityPath(ExportId instanceId)
	{
		InstanceId = instanceId;
	}

	public ExportId InstanceId { get; }

	public EntityPath? Parent { get; }

	public TreePath ToTreePath()
	{
		List<ExportId> path = [];
		for (EntityPath? scan = this; scan != null; scan = scan.Parent)
		{
			path.Add(scan.InstanceId);
		}
		// Walking Parent collects ids leaf first, so reversing gives root-to-leaf order: leaf C
		// under B under root A yields [A, B, C].
		path.Reverse();

		return new TreePath
		{
			PathFromRootToLeaf = [.. path]
		};
	}

	public static EntityPath CreateFromTreePath(TreePath treePath)
	{
		// Index 0 is the root and gets no parent; an empty PathFromRootToLeaf throws on this
		// index.
		EntityPath path = new(treePath.PathFromRootToLeaf[0]);
		for (int i = 1; i < treePath.PathFromRootToLeaf.Length; i++)
		{
			path = new EntityPath(treePath.PathFromRootToLeaf[i], path);
		}
		return path;
	}

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	public bool Equals(EntityPath? other)
	{
		if (other == null) return false;
		if (ReferenceEquals(this, other)) return true;
		// Equals(Parent, other.Parent) recurses up both chains, so two paths match only when every
		// ancestor id matches.
		return InstanceId == other.InstanceId && Equals(Parent, other.Parent);
	}

	/// <inheritdoc cref="object.Equals(object?)"/>
	public override bool Equals(object? obj)
	{
		if (obj == null) return false;
		if (ReferenceEquals(this, obj)) return true;
		return obj is EntityPath other && Equals(other);
	}

	/// <inheritdoc cref="object.GetHashCode"/>
	public override int GetHashCode()
	{
		unchecked
		{
			// Ancestor hashes are folded in recursively; unchecked lets the multiply by 397 wrap
			// instead of throwing.
			return ((Parent != null ? Parent.GetHashCode() : 0) * 397) ^ InstanceId.GetHashCode();
		}
	}

	public override string ToString()
	{
		List<ExportId> path = [];
		EntityPath? scan = this;
		while (scan != null)
		{
			path.Add(scan.InstanceId);
			scan = scan.Parent;
		}

		path.Reverse();
		return string.Join(" / ", path);
	}
	
	class InstanceIdEqualityComparer : IEqualityComparer<EntityPath>
	{
		public bool Equals(EntityPath? x, EntityPath? y)
		{
			ExportId? aInstanceId = x?.InstanceId;
			ExportId? bInstanceId = y?.InstanceId;
			// Exactly one null side means unequal; two null sides mean equal.
			if (aInstanceId == null != (bInstanceId == null))
			{
				return false;
			}
			if (aInstanceId == null)
			{
				return true;
			}
			return aInstanceId == bInstanceId;
		}

		public int GetHashCode(EntityPath path)
		{
			return path.InstanceId.GetHashCode();
		}
	}
}
