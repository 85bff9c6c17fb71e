using System;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
	/// <summary>
	/// A unique identifier for each occurrence of a shattered instance.
	/// </summary>
	public struct SkatteredInstanceId : IEquatable<SkatteredInstanceId>
	{
		/// <summary>
		/// Pairs the definition id with a running number, because several occurrences of one
		/// definition share the same DefinitionId and only the number tells them apart.
		/// </summary>
		public SkatteredInstanceId(ExportId definitionId, int sequentialNumber)
		{
			DefinitionId = definitionId;
			SequentialNumber = sequentialNumber;
		}

		/// <summary>
		/// Id of the component definition that this instance was shattered from.
		/// </summary>
		public ExportId DefinitionId { get; }

		/// <summary>
		/// Sequential number of this instance. Determined by the position in the list, in which this instance was added to
		/// the shattered instances of the <see cref="MaterialShatteringContext"/>.
		/// </summary>
		public int SequentialNumber { get; }

		#region Compare

		public bool Equals(SkatteredInstanceId other)
		{
			return DefinitionId.Equals(other.DefinitionId) && SequentialNumber == other.SequentialNumber;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// A boxed value of any other type, including a bare ExportId, is never equal.
			return obj is SkatteredInstanceId && Equals((SkatteredInstanceId)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked lets the multiply wrap instead of throwing on overflow; 397 spreads
				// DefinitionId's hash before the XOR so ids differing only in SequentialNumber
				// rarely collide.
				return (DefinitionId.GetHashCode() * 397) ^ SequentialNumber;
			}
		}

		public static bool operator ==(SkatteredInstanceId left, SkatteredInstanceId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(SkatteredInstanceId left, SkatteredInstanceId right)
		{
			return !left.Equals(right);
		}

		#endregion
	}
}
