/*
 * With no explicit values, Draft is 0, Production 1 and Deprecated 2, so a default value is Draft.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public enum AssetState
{
    Draft,
    Production,
    Deprecated
}
