/*
 * Pairs an instance definition with its elements keyed by Guid and a set of operation indices.
 */
namespace Eltador.Rhino.Plugin.Assets;

using System;
using System.Collections.Generic;
using global::Rhino.DocObjects;

public class MutableInstanceDefinition
{
    public InstanceDefinition Definition { get; init; }

    public Dictionary<Guid, InstanceDefinitionContent> Elements { get; } = new();

    public HashSet<int> OperationIndices { get; } = new();
}
