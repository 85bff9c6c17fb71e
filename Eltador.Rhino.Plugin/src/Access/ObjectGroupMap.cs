/*
 * Holds the inverse of a group-to-members mapping, so a member id resolves to its group id; each
 * load replaces the whole map.
 */
using System;
using System.Collections.Generic;
using Rhino.DocObjects;

namespace Access
{
	public class ObjectGroupMap : ResettableCache, IMembershipMap, IMembershipSource
	{
		private readonly Dictionary<Guid, Guid> memberToGroup = new Dictionary<Guid, Guid>();

		public ObjectGroupMap()
		{
		}

		public override void Reset()
		{
			base.Reset();
			memberToGroup.Clear();
		}

		public void LoadMemberships(Dictionary<Guid, Guid[]> memberships)
		{
			memberToGroup.Clear();
			foreach (var kvp in memberships)
			{
				foreach (var id in kvp.Value)
				{
					// A member listed under several groups keeps the last group enumerated.
					memberToGroup[id] = kvp.Key;
				}
			}
		}

		public Guid ResolveAlias(Guid id)
		{
			if (memberToGroup.TryGetValue(id, out Guid parentLayer))
			{
				return parentLayer;
			}
			// Unknown ids resolve to Guid.Empty.
			return Guid.Empty;
		}
	}
}
