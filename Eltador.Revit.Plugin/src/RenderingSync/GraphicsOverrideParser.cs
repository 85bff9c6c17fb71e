/*
 * Rewrites an exported world so that element faces carry materials reflecting the Revit view's
 * graphics overrides for surface colour and opacity. ProcessGraphicsOverrides checks that
 * overrides are supported, enabled and the view is valid, then prepares the provider for the view
 * and walks the top-level instances, descending into linked documents. For each element with an
 * override, every face's front material is replaced by an overridden copy under a derived id. The
 * new materials gather in one dictionary that is merged into the returned material set. Rewritten
 * definitions and materials are cached across calls until ClearCaches runs, and any exception
 * returns the input world unchanged.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Colors;
using Eltador.WorldExport;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Element = Autodesk.Revit.DB.Element;
using ExportedWorld = Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.RenderingSync;

public class GraphicsOverrideParser
{
    private readonly IGraphicsOverrideProvider _graphicsOverrideProvider;
    private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
    private readonly ILogger _logger;
    /// <summary>
    /// Maps an original definition and an override to the first rewritten definition made for that
    /// pair, so instances sharing a definition and override keep sharing one rewritten definition.
    /// </summary>
    private readonly Dictionary<(ExportedModelDefinition Definition, GraphicsOverride GraphicsOverride), ExportedModelDefinition> _overriddenDefinitions = new();
    /// <summary>
    /// Keyed by original material id and override; the original material is kept beside the
    /// modified one so a cache hit is used only while the world still holds that same material for
    /// the id.
    /// </summary>
    private readonly Dictionary<(ExportId OriginalMaterialId, GraphicsOverride GraphicsOverride), (WorldGraphMaterial OriginalMaterial, WorldGraphMaterial ModifiedMaterial)> _overriddenMaterials = new();

    public GraphicsOverrideParser(IGraphicsOverrideProvider graphicsOverrideProvider, CurrentRenderingStateProvider currentRenderingStateProvider, ILogger logger)
    {
        _graphicsOverrideProvider = graphicsOverrideProvider;
        _currentRenderingStateProvider = currentRenderingStateProvider;
        _logger = logger;
    }

    /// <summary>
    /// Both caches outlive individual ProcessGraphicsOverrides calls, so clearing them forces every
    /// override material and definition to be rebuilt on the next run.
    /// </summary>
    public void ClearCaches()
    {
        _overriddenDefinitions.Clear();
        _overriddenMaterials.Clear();
    }

    public ExportedWorld.ExportedWorld ProcessGraphicsOverrides(View3D view, ExportedWorld.ExportedWorld exportedWorld)
    {
        if (!RevitMultiVersion.GraphicsOverridesSupported || !_currentRenderingStateProvider.CurrentState.AreGraphicsOverridesEnabled)
        {
            return exportedWorld;
        }

        if (!ViewUtils.IsValidEltadorView(view))
        {
            _logger.LogWarning("Failed to process GraphicsOverrrides, view was not valid.");
            return exportedWorld;
        }

        try
        {
            // Runs once for this view, before any of the per-element override lookups that
            // ProcessElement makes through the provider.
            _graphicsOverrideProvider.Initialize(view);
            // Shared by the whole recursion, including linked documents, and filled with each
            // overridden material under its derived id.
            var additionalMaterials = new Dictionary<ExportId, WorldGraphMaterial>();
            var elementInstances = ProcessElements(view.Document, view, exportedWorld, exportedWorld.Geometry.Definition.SubInstances, additionalMaterials);

            // Only the root definition's SubInstances are replaced. If an added id matched an
            // existing material key, ToDictionary would throw and the catch below would return the
            // original world.
            return new ExportedWorld.ExportedWorld
            {
                Geometry = exportedWorld.Geometry with
                {
                    Definition = exportedWorld.Geometry.Definition with
                    {
                        SubInstances = elementInstances
                    }
                },
                Materials = new WorldGraphMaterials(additionalMaterials.Concat(exportedWorld.Materials).ToDictionary(x => x.Key, y => y.Value))
            };
        }
        catch (Exception e)
        {
            _logger.LogException(e, $"Failed to process GraphicsOverrrides. Document: {view.Document.PathName}. View: {view.Name}", LogLevel.Error);
            return exportedWorld;
        }
    }

    private ExportedModelInstance[] ProcessElements(Document document, View3D view, ExportedWorld.ExportedWorld exportedWorld, IEnumerable<ExportedModelInstance> elementInstances, Dictionary<ExportId, WorldGraphMaterial> additionalMaterials)
    {
        // ToArray forces every element to be processed now, so additionalMaterials is complete
        // before the caller merges it into the materials.
        return elementInstances.Select(elementInstance => ProcessElement(document, view, exportedWorld, elementInstance, additionalMaterials)).ToArray();
    }

    private ExportedModelInstance ProcessElement(Document document, View3D view, ExportedWorld.ExportedWorld exportedWorld, ExportedModelInstance elementInstance, Dictionary<ExportId, WorldGraphMaterial> additionalMaterials)
    {
        var element = GetElement(elementInstance, document);
        // A link instance gets no override of its own; its sub-instances are processed against the
        // linked document, because their ids resolve there.
        if (element is RevitLinkInstance revitLinkInstance)
        {
            var linkDocument = revitLinkInstance.GetLinkDocument();
            var processedLinkElements = ProcessElements(linkDocument, view, exportedWorld, elementInstance.Definition.SubInstances, additionalMaterials);
            return elementInstance with { Definition = elementInstance.Definition with { SubInstances = processedLinkElements } };
        }

        var elementOverride = _graphicsOverrideProvider.GetElementOverride(view, element.Id);
        var filterOverride = _graphicsOverrideProvider.GetFilterOverride(element.Id);
        var categoryOverride = _graphicsOverrideProvider.GetCategoryOverride(view, element);
        // Colour is merged from all three sources by priority, while opacity is taken from the
        // first source that sets one.
        var currentGraphicsOverride = CreateOverride(elementOverride, filterOverride, categoryOverride);

        // Without a colour or an opacity, the instance is returned as is and no material is
        // created.
        if (!currentGraphicsOverride.HasOverride)
        {
            return elementInstance;
        }

        // Definitions go through UpdateDefinition, instances are passed through unchanged, and
        // each face is remapped to an overridden material.
        return WorldGraphOperations.RewriteWorld(elementInstance, UpdateDefinition, i => i, face =>
        {
            var materialFrontId = face.MaterialFront;
            var materialBackId = face.MaterialBack;
            // When the id is missing from the world, faceMaterial stays null and ApplyOverride
            // builds a plain material from the override alone.
            exportedWorld.Materials.TryGetValue(materialFrontId, out var faceMaterial);
            var overrideKey = (materialFrontId, currentGraphicsOverride);
            // The id is built from the material id together with the override, so each distinct
            // pair of material and override gets its own new material entry.
            var elementMaterialId = new ExportId(overrideKey);

            // The back face follows the override only when it shared the front material; a
            // different back material is left as it was.
            if (materialFrontId == materialBackId)
            {
                materialBackId = elementMaterialId;
            }

            // A cached pair is reused only if its stored original equals the world's current
            // material; otherwise a new material is built below and replaces the cache entry.
            if (_overriddenMaterials.TryGetValue(overrideKey, out var materialOverridePair) && materialOverridePair.OriginalMaterial == faceMaterial)
            {
                // We need to update the collection for the returned definition
                additionalMaterials[elementMaterialId] = materialOverridePair.ModifiedMaterial;
                return face with
                {
                    MaterialFront = elementMaterialId,
                    MaterialBack = materialBackId
                };
            }

            var material = ApplyOverride(faceMaterial, currentGraphicsOverride);
            _overriddenMaterials[overrideKey] = (faceMaterial, material);

            // We need to update the collection for the returned definition
            additionalMaterials[elementMaterialId] = material;

            return face with
            {
                MaterialFront = elementMaterialId,
                MaterialBack = materialBackId
            };
        });

        // Returns the cached rewrite for this original definition and override if one exists,
        // otherwise stores and returns the new one, so the first rewrite wins.
        ExportedModelDefinition UpdateDefinition(ExportedModelDefinition updatedDefinition, ExportedModelDefinition originalDefinition)
        {
            var currentKey = (OriginalModelDefinition: originalDefinition, GraphicsOverride: currentGraphicsOverride);

            if (_overriddenDefinitions.TryGetValue(currentKey, out var definition))
            {
                return definition;
            }

            _overriddenDefinitions[currentKey] = updatedDefinition;
            return updatedDefinition;
        }
    }

    private GraphicsOverride CreateOverride(OverrideGraphicSettings? elementOverride,
        OverrideGraphicSettings? filterOverride,
        OverrideGraphicSettings? categoryOverride)
    {
        var color = GetColor(elementOverride, filterOverride, categoryOverride);
        var opacity = GetOpacity(elementOverride, filterOverride, categoryOverride);

        return new GraphicsOverride
        {
            Color = color,
            Opacity = opacity,
        };
    }

    /// <summary>
    /// Uses the base material's AlternativeMaterial as the template. When the base is null or has
    /// no alternative, a plain material is made from the override colour and opacity, with fallback
    /// constants for missing values.
    /// </summary>
    private static WorldGraphMaterial ApplyOverride(WorldGraphMaterial? baseMaterial, GraphicsOverride graphicsOverride)
    {
        var overriddenMaterialTemplate = baseMaterial?.AlternativeMaterial;

        if (overriddenMaterialTemplate is null)
        {
            var defaultMaterial = new DefaultMaterial
            {
                Albedo = new ColorAlbedoSettings() { Color = graphicsOverride.Color },
                Reflection = null,
                Transparency = new AlphaTransparencySettings()
                {
                    Opacity = graphicsOverride.Opacity ?? MaterialConstants.OpacityFallback,
                    RefractiveIndex = MaterialConstants.IndexOfRefractionFallback,
                    TintColor = MaterialConstants.TintColorFallback,
                },
            };

            return new WorldGraphMaterial
            {
                MainMaterial = defaultMaterial,
                AlternativeMaterial = defaultMaterial,
            };
        }
        else
        {
            // A template that is not a DefaultMaterial makes this cast throw, and
            // ProcessGraphicsOverrides then returns the world unchanged.
            var mainMaterial = (DefaultMaterial)overriddenMaterialTemplate;
            var albedoSettings = GetAlbedoSettings(graphicsOverride, mainMaterial.Albedo);
            var transparencySettings = GetTransparencySettings(graphicsOverride, mainMaterial.Transparency);
            // Height and reflection carry over from the template; only albedo and transparency can
            // change.
            var overriddenMainMaterial = new DefaultMaterial
            {
                Albedo = albedoSettings,
                Height = mainMaterial.Height,
                Reflection = mainMaterial.Reflection,
                Transparency = transparencySettings,
            };

            // Main and alternative point to the same overridden material instance.
            return new WorldGraphMaterial
            {
                MainMaterial = overriddenMainMaterial,
                AlternativeMaterial = overriddenMainMaterial
            };
        }
    }

    /// <summary>
    /// Foreground is tried before background, and each counts only when visible, solid-filled and
    /// of valid colour. For example, a visible hatched red foreground over a solid blue background
    /// yields blue.
    /// </summary>
    private bool TryParseSurfaceColor(OverrideGraphicSettings overrideSettings, out dvec3 color)
    {
        if (RevitMultiVersion.GetIsSurfaceForegroundPatternVisible(overrideSettings))
        {
            var surfaceFgPatternId = RevitMultiVersion.GetSurfaceForegroundPatternId(overrideSettings);

            if (_graphicsOverrideProvider.IsSolidFillPattern(surfaceFgPatternId))
            {
                var surfaceFgPatternColor = RevitMultiVersion.GetSurfaceForegroundPatternColor(overrideSettings);

                if (surfaceFgPatternColor.IsValid)
                {
                    color = surfaceFgPatternColor.ToDvec3();
                    return true;
                }
            }
        }

        if (RevitMultiVersion.GetIsSurfaceBackgroundPatternVisible(overrideSettings))
        {
            var surfaceBgPatternId = RevitMultiVersion.GetSurfaceBackgroundPatternId(overrideSettings);

            if (_graphicsOverrideProvider.IsSolidFillPattern(surfaceBgPatternId))
            {
                var surfaceBgPatternColor = RevitMultiVersion.GetSurfaceBackgroundPatternColor(overrideSettings);

                if (surfaceBgPatternColor.IsValid)
                {
                    color = surfaceBgPatternColor.ToDvec3();
                    return true;
                }
            }
        }

        color = dvec3.Zero;
        return false;
    }

    /// <summary>
    /// A transparency of zero or below counts as no override. So an element with transparency 0
    /// does not hide a filter that sets 40, and the filter's value is used.
    /// </summary>
    private static bool TryParseOpacity(OverrideGraphicSettings? overrideSettings, out double opacity)
    {
        opacity = 0.0;

        if (overrideSettings is null)
        {
            return false;
        }

        var transparency = overrideSettings.Transparency;

        if (transparency <= 0)
        {
            return false;
        }

        opacity = MaterialParser.TransparencyToOpacity(transparency);
        return true;
    }

    /// <summary>
    /// Settings are layered from lowest to highest priority (category, filter, element), so later
    /// layers overwrite earlier ones before the merged colour is read.
    /// </summary>
    private GlmSharp.dvec3? GetColor(OverrideGraphicSettings? elementOverrides,
        OverrideGraphicSettings? filterOverrides,
        OverrideGraphicSettings? categoryOverrides)
    {
        var mergedOverrides = new OverrideGraphicSettings();
        ApplyHigherPriorityOverrides(mergedOverrides, categoryOverrides);
        ApplyHigherPriorityOverrides(mergedOverrides, filterOverrides);
        ApplyHigherPriorityOverrides(mergedOverrides, elementOverrides);
        return TryParseSurfaceColor(mergedOverrides, out var color) ? color : null;
    }

    /// <summary>
    /// The element is checked first, then the filter, then the category, and the first source with
    /// a positive transparency decides the opacity.
    /// </summary>
    private static double? GetOpacity(OverrideGraphicSettings? elementOverrides, OverrideGraphicSettings? filterOverrides, OverrideGraphicSettings? categoryOverrides)
    {
        if (TryParseOpacity(elementOverrides, out var elementOpacity))
        {
            return elementOpacity;
        }

        if (TryParseOpacity(filterOverrides, out var filterOpacity))
        {
            return filterOpacity;
        }

        if (TryParseOpacity(categoryOverrides, out var categoryOpacity))
        {
            return categoryOpacity;
        }

        return null;
    }

    /// <summary>
    /// An override colour replaces the albedo with a flat colour; otherwise the template albedo,
    /// such as a texture, is kept.
    /// </summary>
    private static AlbedoSettings GetAlbedoSettings(GraphicsOverride graphicsOverride, AlbedoSettings albedoSettings)
    {
        return graphicsOverride.Color is { } overrideColor
            ? new ColorAlbedoSettings() { Color = overrideColor }
            : albedoSettings;
    }

    /// <summary>
    /// With no override opacity, the template's transparency is returned unchanged.
    /// </summary>
    private static TransparencySettings GetTransparencySettings(GraphicsOverride graphicsOverride, TransparencySettings baseTransparencySettings)
    {
        if (graphicsOverride.Opacity is null)
        {
            return baseTransparencySettings;
        }

        double baseOpacity = 1.0;
        double baseIndexOfRefraction = 1.5;
        ColorSource baseTintColor = MaterialConstants.TintColorFallback;

        // Non-alpha transparency settings fall back to opacity 1.0, refractive index 1.5 and the
        // fallback tint.
        if (baseTransparencySettings is AlphaTransparencySettings alphaSettings)
        {
            baseOpacity = alphaSettings.Opacity;
            baseIndexOfRefraction = alphaSettings.RefractiveIndex;
            baseTintColor = alphaSettings.TintColor;
        }

        // The override can only make a material more transparent. A base opacity of 0.6 with an
        // override of 0.8 stays 0.6, while a non-alpha base with an override of 0.8 becomes 0.8.
        return new AlphaTransparencySettings
        {
            Opacity = Math.Min(graphicsOverride.Opacity.Value, baseOpacity),
            RefractiveIndex = baseIndexOfRefraction,
            TintColor = baseTintColor,
        };
    }

    /// <summary>
    /// Merges one pattern slot at a time, foreground then background, from the higher-priority
    /// settings into baseOverrides, which is changed in place.
    /// </summary>
    private static void ApplyHigherPriorityOverrides(OverrideGraphicSettings baseOverrides, OverrideGraphicSettings? higherPriorityOverrides)
    {
        void ApplyPatternOverrides(
            Func<OverrideGraphicSettings, bool> getIsPatternVisible,
            Action<OverrideGraphicSettings, bool> setPatternVisible,
            Func<OverrideGraphicSettings, ElementId> getPatternId,
            Action<OverrideGraphicSettings, ElementId> setPatternId,
            Func<OverrideGraphicSettings, Color> getPatternColor,
            Action<OverrideGraphicSettings, Color> setPatternColor)
        {
            // A higher layer whose pattern is not visible hides the slot even if a lower layer
            // showed it.
            if (!getIsPatternVisible(higherPriorityOverrides))
            {
                setPatternVisible(baseOverrides, false);
                return;
            }

            var patternColor = getPatternColor(higherPriorityOverrides);

            // A valid colour is copied even when the pattern id below turns out invalid.
            if (patternColor.IsValid)
            {
                setPatternColor(baseOverrides, patternColor);
            }

            var patternId = getPatternId(higherPriorityOverrides);

            // With no pattern id, the slot keeps its earlier id and visibility, and only the
            // colour may have changed.
            if (patternId == ElementId.InvalidElementId)
            {
                return;
            }

            setPatternId(baseOverrides, patternId);

            // If neither this layer nor an earlier one gave a valid colour, white is used so the
            // visible pattern still has a colour.
            if (!getPatternColor(baseOverrides).IsValid)
            {
                var white = new Color(255, 255, 255);
                setPatternColor(baseOverrides, white);
            }

            setPatternVisible(baseOverrides, true);
        }

        ApplyPatternOverrides(
            RevitMultiVersion.GetIsSurfaceForegroundPatternVisible,
            RevitMultiVersion.SetSurfaceForegroundPatternVisible,
            RevitMultiVersion.GetSurfaceForegroundPatternId,
            RevitMultiVersion.SetSurfaceForegroundPatternId,
            RevitMultiVersion.GetSurfaceForegroundPatternColor,
            RevitMultiVersion.SetSurfaceForegroundPatternColor);

        ApplyPatternOverrides(
            RevitMultiVersion.GetIsSurfaceBackgroundPatternVisible,
            RevitMultiVersion.SetSurfaceBackgroundPatternVisible,
            RevitMultiVersion.GetSurfaceBackgroundPatternId,
            RevitMultiVersion.SetSurfaceBackgroundPatternId,
            RevitMultiVersion.GetSurfaceBackgroundPatternColor,
            RevitMultiVersion.SetSurfaceBackgroundPatternColor);
    }

    /// <summary>
    /// Linked-project ids are unwrapped for lookup in the link document. Any other id is cast to
    /// ElementId, and a different type throws into the catch in ProcessGraphicsOverrides.
    /// </summary>
    private static Element GetElement(ExportedModelInstance elementInstance, Document document)
    {
        if (elementInstance.Id.Id is ElementIdInLinkedProject elementIdInLinkedProject)
        {
            return document.GetElement(elementIdInLinkedProject.ElementId);
        }

        var elementId = (ElementId)elementInstance.Id.Id;
        return document.GetElement(elementId);
    }

    /// <summary>
    /// Record value equality lets an override act as a cache and id key, so elements with identical
    /// colour and opacity share cached materials and definitions.
    /// </summary>
    private record GraphicsOverride
    {
        public GlmSharp.dvec3? Color { get; init; }
        public double? Opacity { get; init; }
        public bool HasOverride => Color is not null || Opacity is not null;
    }
}
