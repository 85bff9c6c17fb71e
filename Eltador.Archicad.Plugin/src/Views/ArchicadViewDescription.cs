/*
 * Identifies a view by its navigator item GUID, with its document and name.
 */
using Eltador.Archicad.Plugin.Documents;

namespace Eltador.Archicad.Plugin.Views;

public class ArchicadViewDescription
{
    public required ArchicadDocument Document { get; init;}

    public Guid NavigatorItemGuid { get; set; }

    public string Name { get; set; }
}
