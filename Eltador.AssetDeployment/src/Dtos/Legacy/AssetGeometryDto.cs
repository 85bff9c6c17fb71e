/*
 * Outline geometry as a sequence of 3D points and a sequence of integer indices; both are
 * nullable.
 */
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetGeometryDto
{
  public IEnumerable<VectorDto>? Points { get; set; }

  public IEnumerable<int>? Indices { get; set; }
}
