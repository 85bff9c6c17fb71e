/*
 * Rebuilds an exported model tree bottom-up, applying caller-supplied rewrites to every face,
 * definition and instance. Results are memoized with the original definition as the dictionary
 * key, so a definition shared by several instances is processed once and its instances receive the
 * same rewritten result. New records are made with `with` only when something below differs by !=,
 * so unchanged parts keep their original objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public static class WorldGraphOperations
{
	/// <summary>
	/// Receives the possibly rebuilt definition and the original; its return value is cached and
	/// used by every instance of the original.
	/// </summary>
	public delegate ExportedModelDefinition UpdateDefinitionDelegate(
		ExportedModelDefinition updatedDefinition, ExportedModelDefinition originalDefinition);

	// This function rebuilds tree nodes by applying updateInstance.
	// The same definition may be referenced many times.
	// To avoid reprocessing of the same definition, we cache them in definitions dictionary.
	// This way definitions make graph instead of just tree.
	public static ExportedModelInstance RewriteWorld(
		ExportedModelInstance rootInstance,
		UpdateDefinitionDelegate updateDefinition,
		Func<ExportedModelInstance, ExportedModelInstance> updateInstance,
		Func<ExportedFace, ExportedFace> updateFace)
	{
		var definitions = new Dictionary<ExportedModelDefinition, ExportedModelDefinition>();
		return ProcessInstance(rootInstance);

		ExportedModelInstance ProcessInstance(ExportedModelInstance instance)
		{
			ExportedModelDefinition originalDefinition = instance.Definition;
			ExportedModelDefinition updatedDefinition = ProcessDefinition(originalDefinition);

			// The instance is copied only when its definition changed, but updateInstance is
			// called for every instance.
			ExportedModelInstance updatedInstance = (updatedDefinition != originalDefinition)
				? instance with { Definition = updatedDefinition }
				: instance;

			return updateInstance(updatedInstance);
		}

		ExportedModelDefinition ProcessDefinition(ExportedModelDefinition definition)
		{
			if (definitions.TryGetValue(definition, out ExportedModelDefinition processedDefinition))
			{
				return processedDefinition;
			}

			bool changed = false;

			// Sub-instances are processed first, so updateDefinition sees already-rewritten
			// children.
			ExportedModelInstance[] subInstances = definition.SubInstances.Select(instance =>
			{
				var processedInstance = ProcessInstance(instance);
				if (processedInstance != instance)
				{
					changed = true;
				}
				return processedInstance;
			}).ToArray();

			ExportedModelContent definitionContent = ProcessContent(definition.Content);
			if (definitionContent != definition.Content)
			{
				changed = true;
			}

			// Content and sub-instances are replaced together when either changed.
			ExportedModelDefinition updatedDefinition = changed
				? definition with { Content = definitionContent, SubInstances = subInstances }
				: definition;

			processedDefinition = updateDefinition(updatedDefinition, definition);
			definitions[definition] = processedDefinition;
			return processedDefinition;
		}

		ExportedModelContent ProcessContent(ExportedModelContent content)
		{
			if (content is ExportedGeometry geometry)
			{
				bool changed = false;

				// ConvertAll always builds a new array, but it is used only if some face changed.
				ExportedFace[] faces = Array.ConvertAll(geometry.Faces, face =>
				{
					ExportedFace newFace = updateFace(face);
					if (newFace != face)
					{
						changed = true;
					}
					return newFace;
				});

				if (changed)
				{
					return geometry with { Faces = faces };
				}
			}
			return content;
		}
	}
}
