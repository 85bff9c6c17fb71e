/*
 * Record struct holding an element's name, layer and groups, stored per Guid in
 * ArchicadExportCache; its equality compares Groups by array reference.
 */
namespace Eltador.Archicad.Plugin.RenderingSync;

using System.Diagnostics;
using Eltador.Archicad.ArchicadApi;

[DebuggerDisplay($"{{{nameof(Name)}}} (Layer {{{nameof(Layer)}.{nameof(Layer.Name)}}} - {{{nameof(Groups)}.{nameof(Groups.Length)}}} Groups")]
public record struct ExportElementInfo(string Name, HierarchyElement Layer, HierarchyElement[] Groups);
