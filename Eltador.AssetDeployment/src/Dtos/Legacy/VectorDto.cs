/*
 * Immutable three-float vector; its getter-only properties are set only in the constructor.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public struct VectorDto
{
  public VectorDto(float x, float y, float z)
  {
    X = x;
    Y = y;
    Z = z;
  }

  public float X { get; }

  public float Y { get; }

  public float Z { get; }
}
