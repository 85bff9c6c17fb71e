using System.Collections.Generic;
using System.Linq;

namespace MaterialConversion
{
	/// <summary>
	/// Snapshot of the changes collected up to a point in time.
	/// </summary>
	public sealed class ChangeSnapshot
	{

		#region - Fields

		/// <summary>
		/// Collected changes.
		/// </summary>
		readonly List<ChangeRecord> CollectedChanges;

		#endregion

		#region - Initialization

		/// <summary>
		/// Construct an instance of this class.
		/// </summary>
		/// <param name="changes">Collected changes.</param>
		public ChangeSnapshot(IEnumerable<ChangeRecord> changes)
		{
			// The list is copied on construction, so later changes to the source do not reach the
			// snapshot.
			CollectedChanges = changes.ToList();
		}

		#endregion

		#region - Exposed API

		/// <summary>
		/// Changes in this snapshot.
		/// </summary>
		public List<ChangeRecord> Changes
		{
			get
			{
				// Returns the snapshot's own list, so callers can change its contents.
				return CollectedChanges;
			}
		}

		#endregion

	}
}
