/*
 * Strongly typed integer ids for the materials, definitions, instances and groups of a flattened
 * world. Each struct wraps one int, compares and hashes by that int alone, and converts implicitly
 * to and from int, so an id can stand in for a plain int and back.
 */
using System;
using System.Runtime.CompilerServices;
using GlmSharp;

namespace Eltador.Cad.Remote
{
  /// <summary>
  /// As separate struct types, a material id can't be passed where another id type is expected; C#
  /// chains no two user-defined conversions, so crossing types needs an explicit cast through int.
  /// </summary>
  public readonly struct FlatWorldMaterialId : IEquatable<FlatWorldMaterialId>
  {
    public int Id { get; init; }

    public bool Equals (FlatWorldMaterialId other) => Id == other.Id;
    public override bool Equals (object? obj) => obj is FlatWorldMaterialId i && Equals (i);

    /// <summary>
    /// The hash is the Id itself; a default value has Id 0 and hashes to 0.
    /// </summary>
    public override int GetHashCode () => Id;
    public override string ToString () => Id.ToString ();
    public static implicit operator int (FlatWorldMaterialId id) => id.Id;
    /// <summary>
    /// Any int becomes an id: 7 gives an id whose Id is 7, with no range or sign check.
    /// </summary>
    public static implicit operator FlatWorldMaterialId (int id) => new FlatWorldMaterialId { Id = id };
  }

  public readonly struct FlatWorldDefinitionId : IEquatable<FlatWorldDefinitionId>
  {
    public int Id { get; init; }

    public bool Equals (FlatWorldDefinitionId other) => Id == other.Id;
    public override bool Equals (object? obj) => obj is FlatWorldDefinitionId i && Equals (i);

    public override int GetHashCode () => Id;
    public override string ToString () => Id.ToString ();
    public static implicit operator int (FlatWorldDefinitionId id) => id.Id;
    public static implicit operator FlatWorldDefinitionId (int id) => new FlatWorldDefinitionId { Id = id };
  }

  public readonly struct FlatWorldInstanceId : IEquatable<FlatWorldInstanceId>
  {
    public int Id { get; init; }

    public bool Equals (FlatWorldInstanceId other) => Id == other.Id;
    public override bool Equals (object? obj) => obj is FlatWorldInstanceId i && Equals (i);

    public override int GetHashCode () => Id;
    public override string ToString () => Id.ToString ();
    public static implicit operator int (FlatWorldInstanceId id) => id.Id;
    public static implicit operator FlatWorldInstanceId (int id) => new FlatWorldInstanceId { Id = id };
  }

  public readonly struct FlatWorldGroupId : IEquatable<FlatWorldGroupId>
  {
    public int Id { get; init; }

    public bool Equals (FlatWorldGroupId other) => Id == other.Id;
    public override bool Equals (object? obj) => obj is FlatWorldGroupId i && Equals (i);

    public override int GetHashCode () => Id;
    /// <summary>
    /// Only the group id declares == and !=; the other three structs have none, so compare them
    /// with Equals.
    /// </summary>
    public static bool operator == (FlatWorldGroupId lhs, FlatWorldGroupId rhs) =>
      lhs.Equals (rhs);
    public static bool operator != (FlatWorldGroupId lhs, FlatWorldGroupId rhs) =>
      !(lhs == rhs);

    public override string ToString () => Id.ToString ();
    public static implicit operator int (FlatWorldGroupId id) => id.Id;
    public static implicit operator FlatWorldGroupId (int id) => new FlatWorldGroupId { Id = id };
  }
}
