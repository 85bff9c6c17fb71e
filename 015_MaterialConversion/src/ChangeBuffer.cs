using System;
using System.Linq;
using System.Collections.Generic;

namespace MaterialConversion
{
	/// <summary>
	/// Thread-safe buffer for change records. Collects changes so they can be retrieved and cleared at once while new changes may still arrive.
	/// </summary>
	public sealed class ChangeBuffer: IBufferChannel
	{

		#region - Fields

		/// <summary>
		/// Source of the live update state.
		/// </summary>
		readonly IObservableValue Core;

		/// <summary>
		/// The collected changes.
		/// </summary>
		List<ChangeRecord> CollectedChanges;

		/// <summary>
		/// Changes held back until a tracked change arrives; they are then appended to <see cref="CollectedChanges"/>.
		/// </summary>
		List<ChangeRecord> NewChanges;

		/// <summary>
		/// Lock guarding <see cref="CollectedChanges"/> and <see cref="NewChanges"/>.
		/// </summary>
		readonly object DocumentStoreLock = new object();

		/// <summary>
		/// Types that we will track.
		/// </summary>
		static readonly Type[] TrackedTypes = { typeof(ElementRecord), typeof(GlobalChangeRecord) };

		#endregion

		/// <summary>
		/// Construct a change buffer.
		/// </summary>
		/// <param name="core">Source of the live update state.</param>
		public ChangeBuffer(IObservableValue core)
		{
			Core = core;

			// NewChanges must exist before any Push, which appends to it whenever the record is
			// not deferred.
			ResetNewChanges();
			ResetCollectedChanges();
		}

		#region - Exposed Methods

		public void Push(ChangeRecord change)
		{
			lock(DocumentStoreLock)
			{
				// A deferred record goes straight into the collected list and drops every record
				// still held back, so those held-back records are never delivered.
				if(IsDeferredChange(change))
				{
					CollectedChanges.Add(change);
					ResetNewChanges();
				}
				else
				{
					NewChanges.Add(change);
				}

				// Checked after the branch above, so a tracked record is first added to NewChanges
				// and then released to the collected list together with everything held back
				// before it.
				if(IsTrackedChange(change))
				{
					// Held-back records keep their arrival order and go in after anything already
					// collected.
					CollectedChanges.AddRange(NewChanges);
					ResetNewChanges();
				}
			}
		}

		public ChangeSnapshot Pull()
		{
			lock(DocumentStoreLock)
			{
				// While live updates are paused, an empty snapshot is returned and the collected
				// records stay in the buffer for a later Pull.
				if(Core.Value.IsLiveUpdatesPaused)
				{
					return new ChangeSnapshot(Enumerable.Empty<ChangeRecord>());
				}

				// The snapshot copies the list, and a fresh list then replaces the collected one,
				// so a Push after the lock is released cannot change a snapshot already returned.
				var changes = new ChangeSnapshot(CollectedChanges);

				ResetCollectedChanges();

				return changes;
			}
		}

		#endregion

		#region - Implementation

		void ResetNewChanges()
		{
			NewChanges = new List<ChangeRecord>();
		}

		void ResetCollectedChanges()
		{
			CollectedChanges = new List<ChangeRecord>();
		}

		internal bool HasNoChanges()
		{
			lock(DocumentStoreLock)
			{
				// Held-back records count as well, so this is false even when Pull would return
				// nothing.
				return (NewChanges.Count + CollectedChanges.Count) == 0;
			}
		}

		static bool IsTrackedChange(ChangeRecord change)
		{
			// Matches the exact runtime type only, so a subclass of a tracked type would not count
			// as tracked.
			return TrackedTypes.Contains(change.GetType());
		}

		static bool IsDeferredChange(ChangeRecord change)
		{
			return change is DeferredChangeRecord;
		}

		#endregion

	}
}
