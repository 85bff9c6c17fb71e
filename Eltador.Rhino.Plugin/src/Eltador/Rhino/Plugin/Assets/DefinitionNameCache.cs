/*
 * Hands out instance definition names that do not clash with those in a document. It starts from a
 * snapshot of the document's existing names and remembers every name it hands out.
 */
namespace Eltador.Rhino.Plugin.Assets;

using System.Collections.Generic;
using System.Linq;
using global::Rhino;

public class DefinitionNameCache
{
    private HashSet<string> NameCache { get; init; }

    public static DefinitionNameCache Create(RhinoDoc document)
    {
        var uniqueNameHashSet = new HashSet<string>(
            document.InstanceDefinitions.Select(i => i.Name));

        return new DefinitionNameCache
        {
            NameCache = uniqueNameHashSet
        };
    }

    public string CreateUniqueName(string? originalName)
    {
        string baseName = originalName?.Trim();

        var counter = 0;
        var proposedName = baseName;
        // Appends a counter after a space: if "Chair" and "Chair 1" exist, "Chair" becomes "Chair
        // 2".
        while (NameCache.Contains(proposedName))
        {
            proposedName = $"{baseName} {++counter}";
        }

        NameCache.Add(proposedName);

        return proposedName;
    }
}
