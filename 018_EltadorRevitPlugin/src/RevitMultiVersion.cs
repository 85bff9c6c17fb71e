/*
 * Wraps Revit API calls in extension and static methods with uniform signatures, so the rest of
 * the plugin calls these instead of the API members directly. Most members forward a single call
 * or property. A few adapt shapes: they copy asset double arrays into lists, parse element ids
 * from asset properties, and clear and restore the selection around a custom export. The reload
 * and theme subscriptions do nothing, GraphicsOverridesSupported reports false, and the filter and
 * surface pattern accessors throw NotSupportedException. ParameterSpecification and
 * UnitSpecification convert implicitly to and from ParameterType and DisplayUnitType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.Utility;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.RenderingSync;

namespace Eltador.Revit.Plugin
{
    public static class RevitMultiVersion
    {
        #region AssetPropertyExtensionMethods

        /// <summary>
        /// Key for symbol geometry that compares, hashes and prints by SymbolId alone. Two
        /// identifiers built from instances of the same symbol are therefore equal and collapse
        /// into one entry of a dictionary or set.
        /// </summary>
        public readonly struct SymbolGeometryIdentifier : IEquatable<SymbolGeometryIdentifier>
        {
            public ElementId SymbolId { get; init; }

            public bool Equals(SymbolGeometryIdentifier other)
            {
                return SymbolId == other.SymbolId;
            }

            public override bool Equals(object obj)
            {
                return obj is SymbolGeometryIdentifier other && Equals(other);
            }

            public override int GetHashCode()
            {
                return SymbolId.GetHashCode();
            }

            public override string ToString()
            {
                return SymbolId.ToString();
            }
        }

        /// <summary>
        /// Reads Value at indices 0 to 2 and copies them into a new three-element array. The caller
        /// gets its own list rather than the asset's Value object.
        /// </summary>
        public static IList<double> GetValueAsDoubles(this AssetPropertyDoubleArray3d asset)
        {
            var doubleArray = asset.Value;
            return new[] { doubleArray[0], doubleArray[1], doubleArray[2] };
        }

        /// <summary>
        /// Same copy as the three-component version, but with indices 0 to 3 into a four-element
        /// array.
        /// </summary>
        public static IList<double> GetValueAsDoubles(this AssetPropertyDoubleArray4d asset)
        {
            var doubleArray = asset.Value;
            return new[] { doubleArray[0], doubleArray[1], doubleArray[2], doubleArray[3] };
        }

        /// <summary>
        /// The iterator runs lazily: get_Assets is called on the first MoveNext, not when GetAssets
        /// is called. The foreach casts each item to Asset, so an item of another type would throw
        /// during enumeration.
        /// </summary>
        public static IEnumerable<Asset> GetAssets(this Autodesk.Revit.ApplicationServices.Application application, AssetType assetType)
        {
            foreach (Asset asset in application.get_Assets(assetType))
            {
                yield return asset;
            }
        }

        /// <summary>
        /// Both lookups forward to the AssetProperties indexer, one by name and one by position.
        /// </summary>
        public static AssetProperty FindByName(this AssetProperties assetProperties, string name) => assetProperties[name];

        public static AssetProperty Get(this AssetProperties assetProperties, int index) => assetProperties[index];

        /// <summary>
        /// A null result from ParseInt becomes InvalidElementId. Any other value is cast to int and
        /// wrapped, so a parsed 42 gives an ElementId of 42.
        /// </summary>
        public static ElementId ParseElementId(this AssetProperty assetProperty)
        {
            var parsedValue = assetProperty.ParseInt();
            return parsedValue == null ? ElementId.InvalidElementId : new ElementId((int)parsedValue);
        }

        #endregion

        public static ProjectPosition GetProjectPosition(this ProjectLocation projectLocation, XYZ point)
        {
            return projectLocation.get_ProjectPosition(point);
        }

        public static SiteLocation GetSiteLocation(this ProjectLocation projectLocation)
        {
            return projectLocation.SiteLocation;
        }

        public static XYZ GetFaceNormal(this PlanarFace face)
        {
            return face.FaceNormal;
        }


        /// <summary>
        /// Both methods take a Category and pass its Id, because the View methods they call take an
        /// ElementId.
        /// </summary>
        public static bool GetCategoryHidden(this View view, Category category)
        {
            return view.GetCategoryHidden(category.Id);
        }

        public static void SetCategoryHidden(this View view, Category category, bool hide)
        {
            view.SetCategoryHidden(category.Id, hide);
        }

        public static Plane CreatePlaneByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }

        /// <summary>
        /// True only when the active view of the active UI document uses the Raytrace display
        /// style.
        /// </summary>
        public static bool IsInRaytraceMode(UIApplication application)
        {
            if (application.ActiveUIDocument.ActiveView.DisplayStyle == DisplayStyle.Raytrace)
                return true;
            else
                return false;
        }

        public static ImageView CreateImageView(Document document, string imageFileName)
        {
            return ImageView.Create(document, imageFileName);
        }

        /// <summary>
        /// Adds the parameter under the group obtained by casting -5000175 to
        /// BuiltInParameterGroup. ParameterSpecification converts implicitly to ParameterType for
        /// the API call.
        /// </summary>
        public static FamilyParameter AddParameter(this FamilyManager manager, string parameter,
                                                   ParameterSpecification parameterSpecification, bool isInstance)
        {
            return manager.AddParameter(parameter, (BuiltInParameterGroup)(-5000175), parameterSpecification,
                                        isInstance);
        }

        public static bool IsPerspective(this CameraInfo cameraInfo)
        {
            return cameraInfo.IsPerspective;
        }

        /// <summary>
        /// Wraps the instance's symbol id, so all instances of one symbol produce equal keys.
        /// </summary>
        public static SymbolGeometryIdentifier GetSymbolGeometryIdentifier(this InstanceNode node)
        {
            return new SymbolGeometryIdentifier { SymbolId = node.GetSymbolId() };
        }

        /// <summary>
        /// Returns the display label of the definition's ParameterGroup, not the enum member's
        /// name.
        /// </summary>
        public static string GetGroupName(this Definition definition)
        {
            return LabelUtils.GetLabelFor(definition.ParameterGroup);
        }

        public static int GetValue(this ElementId id)
        {
            return id.IntegerValue;
        }

        /// <summary>
        /// Clears the selection before exporting and restores the saved ids in finally. The user's
        /// selection therefore returns whether the export succeeds, the error is logged, or an
        /// exception is rethrown.
        /// </summary>
        public static void ExportView(this CustomExporter exporter, UIApplication application, View3D view, ExportContext exportContext, ILogger logger)
        {
            var activeUIDocument = application.ActiveUIDocument;

            var selectedIds = activeUIDocument.Selection.GetElementIds();

            activeUIDocument.Selection.SetElementIds(new List<ElementId>());

            try
            {
                exporter.Export(view);
            }
            catch (Autodesk.Revit.Exceptions.ExternalApplicationException)
            {
                // InnerException exposes SourceException and Throw, as an ExceptionDispatchInfo
                // does. It holds an error captured inside the export context, which can be
                // inspected here or rethrown with its original stack.
                var internalExport3dContext = exportContext.InnerException;
                // An ArgumentException whose stack trace mentions Autodesk.Revit.DB.Transform is
                // only logged, and the method returns normally. Any other error is rethrown.
                if (internalExport3dContext?.SourceException is Autodesk.Revit.Exceptions.ArgumentException fromTransformArgumentException &&
                    fromTransformArgumentException.StackTrace.Contains("Autodesk.Revit.DB.Transform"))
                {
                    logger.LogException(internalExport3dContext.SourceException);
                }
                else
                {
                    // When a captured inner error exists, Throw rethrows it with its original
                    // stack and control leaves here. The bare throw is reached only when there is
                    // none, and it rethrows the Revit exception itself.
                    internalExport3dContext?.Throw();
                    throw;
                }
                
            }
            finally
            {
                activeUIDocument.Selection.SetElementIds(selectedIds);
            }
        }

        /// <summary>
        /// All eight reload subscribe and unsubscribe overloads ignore their handler. A handler
        /// passed through them is never attached, so it is never called from here.
        /// </summary>
        public static void SubscribeDocumentReloadingLatest(this ControlledApplication application,
                                                            EventHandler<DocumentReloadingLatestEventArgs>
                                                                eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void SubscribeDocumentReloadingLatest(this Autodesk.Revit.ApplicationServices.Application application,
                                                            EventHandler<DocumentReloadingLatestEventArgs>
                                                                eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void SubscribeDocumentReloadedLatest(this ControlledApplication application,
                                                           EventHandler<DocumentReloadedLatestEventArgs> eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void SubscribeDocumentReloadedLatest(this Autodesk.Revit.ApplicationServices.Application application,
                                                           EventHandler<DocumentReloadedLatestEventArgs> eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void UnsubscribeDocumentReloadingLatest(this ControlledApplication application,
                                                              EventHandler<DocumentReloadingLatestEventArgs>
                                                                  eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void UnsubscribeDocumentReloadingLatest(this Autodesk.Revit.ApplicationServices.Application application,
                                                              EventHandler<DocumentReloadingLatestEventArgs>
                                                                  eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void UnsubscribeDocumentReloadedLatest(this ControlledApplication application,
                                                             EventHandler<DocumentReloadedLatestEventArgs>
                                                                 eventHandler)
        {
            // Never happens in the old Revit API
        }

        public static void UnsubscribeDocumentReloadedLatest(this Autodesk.Revit.ApplicationServices.Application application,
                                                             EventHandler<DocumentReloadedLatestEventArgs>
                                                                 eventHandler)
        {
            // Never happens in the old Revit API
        }

        /// <summary>
        /// The callback is dropped, so onThemeChanged is never invoked through this method.
        /// </summary>
        public static void SubscribeToThemeChanged(UIControlledApplication uiControlledApplication, Action onThemeChanged)
        {
            // Never happens in the old Revit API
        }

        /// <summary>
        /// Reports that graphics overrides are unavailable. Every filter and surface pattern member
        /// below throws NotSupportedException.
        /// </summary>
        public static bool GraphicsOverridesSupported => false;

        public static IList<ElementId> GetOrderedFilters(this View view)
        {
            throw new NotSupportedException();
        }

        public static bool GetIsFilterEnabled(this View view, ElementId filterElementId)
        {
            throw new NotSupportedException();
        }

        public static ElementFilter GetElementFilter(this ParameterFilterElement parameterFilterElement)
        {
            throw new NotSupportedException();
        }

        public static bool GetIsSurfaceForegroundPatternVisible(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceForegroundPatternVisible(OverrideGraphicSettings graphicSettings,
                                                              bool fillPatternVisible)
        {
            throw new NotSupportedException();
        }

        public static ElementId GetSurfaceForegroundPatternId(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceForegroundPatternId(OverrideGraphicSettings graphicSettings, ElementId fillPatternId)
        {
            throw new NotSupportedException();
        }

        public static Color GetSurfaceForegroundPatternColor(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceForegroundPatternColor(OverrideGraphicSettings graphicSettings, Color color)
        {
            throw new NotSupportedException();
        }

        public static bool GetIsSurfaceBackgroundPatternVisible(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceBackgroundPatternVisible(OverrideGraphicSettings graphicSettings,
                                                              bool fillPatternVisible)
        {
            throw new NotSupportedException();
        }

        public static ElementId GetSurfaceBackgroundPatternId(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceBackgroundPatternId(OverrideGraphicSettings graphicSettings, ElementId fillPatternId)
        {
            throw new NotSupportedException();
        }

        public static Color GetSurfaceBackgroundPatternColor(OverrideGraphicSettings graphicSettings)
        {
            throw new NotSupportedException();
        }

        public static void SetSurfaceBackgroundPatternColor(OverrideGraphicSettings graphicSettings, Color color)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Forwards to Category.GetCategory, resolving the category from the document and element
        /// id.
        /// </summary>
        public static Category GetCategory(Document document, ElementId elementId)
        {
            return Category.GetCategory(document, elementId);
        }

        public static ElementId GetId(this Category category)
        {
            return category.Id;
        }
    }

    /// <summary>
    /// Wraps a ParameterType with implicit conversions in both directions. YesNo, Text, Length or a
    /// raw ParameterType can be passed wherever either type is expected, as AddParameter does when
    /// it hands the value to FamilyManager.
    /// </summary>
    public readonly struct ParameterSpecification
    {
        private ParameterType ParameterType { get; }

        public ParameterSpecification(ParameterType parameterType)
        {
            ParameterType = parameterType;
        }

        public static implicit operator ParameterType(ParameterSpecification parameterSpecification)
        {
            return parameterSpecification.ParameterType;
        }

        public static implicit operator ParameterSpecification(ParameterType parameterType)
        {
            return new ParameterSpecification(parameterType);
        }

        /// <summary>
        /// These static instances are created once, when the type is initialized, and are then
        /// shared by every caller.
        /// </summary>
        public static ParameterSpecification YesNo { get; } = new ParameterSpecification(ParameterType.YesNo);

        public static ParameterSpecification Text { get; } = new ParameterSpecification(ParameterType.Text);

        public static ParameterSpecification Length { get; } = new ParameterSpecification(ParameterType.Length);
    }

    /// <summary>
    /// The same two-way wrapper for DisplayUnitType. Feet returns the raw decimal-feet enum value,
    /// which converts implicitly to UnitSpecification where that type is required.
    /// </summary>
    public readonly struct UnitSpecification
    {
        public static DisplayUnitType Feet
        {
            get => DisplayUnitType.DUT_DECIMAL_FEET;
        }

        private DisplayUnitType DisplayUnitType { get; }

        public UnitSpecification(DisplayUnitType displayUnitType)
        {
            DisplayUnitType = displayUnitType;
        }

        public static implicit operator DisplayUnitType(UnitSpecification unitSpecification)
        {
            return unitSpecification.DisplayUnitType;
        }

        public static implicit operator UnitSpecification(DisplayUnitType displayUnitType)
        {
            return new UnitSpecification(displayUnitType);
        }
    }
}
