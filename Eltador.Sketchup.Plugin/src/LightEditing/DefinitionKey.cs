/*
 * Immutable value key that pairs a MaterialKey with a sequence number. Two keys are equal only
 * when both parts are equal, so it can key dictionaries and hash sets.
 */
using System;

namespace LightEditing
{
	public struct DefinitionKey : IEquatable<DefinitionKey>
	{
		private readonly MaterialKey definitionId;
		private readonly int sequentialNumber;

		public DefinitionKey(MaterialKey definitionId, int sequentialNumber)
		{
			this.definitionId = definitionId;
			this.sequentialNumber = sequentialNumber;
		}

		public MaterialKey DefinitionId
		{
			get { return definitionId; }
		}

		public int SequentialNumber
		{
			get { return sequentialNumber; }
		}

		public bool Equals(DefinitionKey other)
		{
			return definitionId.Equals(other.DefinitionId) && sequentialNumber == other.SequentialNumber;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			// Only a boxed DefinitionKey can compare equal, while null and other types give false.
			return obj is DefinitionKey && Equals((DefinitionKey)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiplication by 397 wrap on overflow instead of throwing
				// OverflowException when the project builds with checked arithmetic.
				return (definitionId.GetHashCode() * 397) ^ sequentialNumber;
			}
		}

		public static bool operator ==(DefinitionKey left, DefinitionKey right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(DefinitionKey left, DefinitionKey right)
		{
			return !left.Equals(right);
		}
	}
}
