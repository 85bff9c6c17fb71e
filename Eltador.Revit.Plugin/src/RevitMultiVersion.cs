/*
 * Routes Revit API calls through one set of static and extension methods. Most of them forward
 * directly to the matching Revit member. A few return fixed answers: IsInRaytraceMode is always
 * false, GraphicsOverridesSupported is always true, and SubscribeToThemeChanged does nothing.
 * ExportView is the only method with real logic. It clears the selection, runs the exporter, logs
 * and swallows one known Transform-related failure, and restores the selection.
 * SymbolGeometryIdentifier keys instance geometry by symbol id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.RenderingSync;

#pragma warning disable CS0168

namespace Eltador.Revit.Plugin
{
    public static class RevitMultiVersion
    {
        //
        // Revit 2019, 2020 and 2021:
        //

        public static ElementId ParseElementId(this AssetProperty assetProperty) =>
            assetProperty.ParseInt() is { } i ? new ElementId(i) : ElementId.InvalidElementId;
        
        /// <summary>
        /// Plain forward to PlanarFace.FaceNormal.
        /// </summary>
        public static XYZ GetFaceNormal(this PlanarFace face) =>
            face.FaceNormal;

        /// <summary>
        /// Accepts the Category object and passes its Id to the id-based Revit overload.
        /// </summary>
        public static bool GetCategoryHidden(this View view, Category category) =>
            view.GetCategoryHidden(category.Id);

        /// <summary>
        /// Same id-based forwarding as GetCategoryHidden, but for setting visibility.
        /// </summary>
        public static void SetCategoryHidden(this View view, Category category, bool hide) =>
            view.SetCategoryHidden(category.Id, hide);
        
        /// <summary>
        /// Thin wrapper over Plane.CreateByNormalAndOrigin.
        /// </summary>
        public static Plane CreatePlaneByNormalAndOrigin(XYZ normal, XYZ origin) =>
            Plane.CreateByNormalAndOrigin(normal, origin);

        /// <summary>
        /// Always false whatever application is passed, so callers that branch on raytrace mode
        /// never take that branch.
        /// </summary>
        public static bool IsInRaytraceMode(UIApplication application) =>
            false;

        /// <summary>
        /// ImageTypeSource.Link links the image file rather than importing it into the document.
        /// </summary>
        public static ImageView CreateImageView(Document document, string imageFileName) =>
            ImageView.Create(document, new ImageTypeOptions(imageFileName, false, ImageTypeSource.Link));

        /// <summary>
        /// Always puts the new parameter in the PG_TEXT group. The ParameterSpecification argument
        /// converts implicitly to ParameterType, which selects the ParameterType overload of
        /// FamilyManager.AddParameter.
        /// </summary>
        public static FamilyParameter AddParameter(this FamilyManager manager, string parameter, ParameterSpecification parameterSpecification, bool isInstance) =>
            manager.AddParameter(parameter, BuiltInParameterGroup.PG_TEXT, parameterSpecification, isInstance);

        /// <summary>
        /// Forwards CameraInfo.IsPerspective.
        /// </summary>
        public static bool IsPerspective(this CameraInfo cameraInfo) =>
            cameraInfo.IsPerspective;
        
        /// <summary>
        /// Equality and hashing use only SymbolId. Instance nodes of the same symbol therefore
        /// produce equal keys and collapse into one entry in a dictionary or set.
        /// </summary>
        public readonly struct SymbolGeometryIdentifier : IEquatable<SymbolGeometryIdentifier>
        {
            /// <summary>
            /// Settable only in an object initializer, as GetSymbolGeometryIdentifier does.
            /// </summary>
            public ElementId SymbolId { get; init; }
        
            public bool Equals(SymbolGeometryIdentifier other) =>
                SymbolId == other.SymbolId;

            public override bool Equals(object? obj) =>
                obj is SymbolGeometryIdentifier symbolGeometryIdentifier && Equals(symbolGeometryIdentifier);

            /// <summary>
            /// Consistent with Equals: equal SymbolIds give equal hashes.
            /// </summary>
            public override int GetHashCode() =>
                SymbolId.GetHashCode();

            public override string ToString() =>
                SymbolId.ToString();
        }
        
        /// <summary>
        /// Built from the node's symbol id alone; the node's transform plays no part in the key.
        /// </summary>
        public static SymbolGeometryIdentifier GetSymbolGeometryIdentifier(this InstanceNode node) =>
            new SymbolGeometryIdentifier()
            {
                SymbolId = node.GetSymbolId()
            };

        /// <summary>
        /// Returns the display label of the definition's parameter group, not its enum name.
        /// </summary>
        public static string GetGroupName(this Definition definition) =>
            LabelUtils.GetLabelFor(definition.ParameterGroup);

        /// <summary>
        /// Exposes ElementId.IntegerValue as an int.
        /// </summary>
        public static int GetValue(this ElementId id) =>
            id.IntegerValue;

        /// <summary>
        /// Exports the given view as configured by the exporter.
        /// </summary>
        /// <remarks><para>
        /// If an exception known to be caused by
        /// https://forums.autodesk.com/t5/revit-api-forum/exporting-detail-tessellation-is-failing/m-p/9493785 is
        /// encountered, it is logged and the plugin continues. This also means that it is not necessary
        /// for callers to check if views can be exported in the first place.
        /// </para><para>
        /// Also sets selection to empty during export because selecting objects causes obscure exceptions at the
        /// time of this writing. This behavior is mitigated by immediately resetting original selection after export.
        /// </para></remarks>
        public static void ExportView(this CustomExporter exporter, UIApplication application, View3D view, ExportContext exportContext, ILogger logger)
        {
            UIDocument uIDocument = application.ActiveUIDocument;
            // The current selection is saved before it is cleared, so it can be put back in the
            // finally block.
            ICollection<ElementId> currentSelection = uIDocument.Selection.GetElementIds();
            // An empty list empties the selection while the export runs.
            uIDocument.Selection.SetElementIds(new List<ElementId>());
            try
            {
                exporter.Export(view);
            }
            catch (ExternalApplicationException)
            {
                // The export context's stored InnerException is checked to find the cause behind
                // the ExternalApplicationException.
                ExceptionDispatchInfo? innerExceptionDispatchInfo = exportContext.InnerException;
                // Only a Revit ArgumentException whose stack trace mentions
                // Autodesk.Revit.DB.Transform is logged. In that case ExportView returns normally,
                // with the view possibly partly exported.
                if (innerExceptionDispatchInfo?.SourceException is Autodesk.Revit.Exceptions.ArgumentException argumentException &&
                    argumentException.StackTrace.Contains("Autodesk.Revit.DB.Transform"))
                {
                    logger.LogException(innerExceptionDispatchInfo.SourceException);
                }
                else
                {
                    // Throw rethrows the stored exception with its original stack. When nothing is
                    // stored, the call is skipped and the bare throw rethrows the
                    // ExternalApplicationException instead.
                    innerExceptionDispatchInfo?.Throw();
                    throw;
                }
            }
            finally
            {
                // Runs on success, on the swallowed case and on rethrow alike, so the user's
                // selection always comes back.
                uIDocument.Selection.SetElementIds(currentSelection);
            }
        }
        
        #region Deprecated Event Handling Methods
        
        /// <summary>
        /// The subscribe and unsubscribe helpers exist for both ControlledApplication and
        /// Application. They use += and -=, so subscribing the same handler twice delivers each
        /// event twice, and every unsubscribe removes one subscription.
        /// </summary>
        public static void SubscribeDocumentReloadingLatest(
            this ControlledApplication application,
            EventHandler<DocumentReloadingLatestEventArgs> eventHandler) =>
            application.DocumentReloadingLatest += eventHandler;
        
        public static void SubscribeDocumentReloadingLatest(
            this Application application,
            EventHandler<DocumentReloadingLatestEventArgs> eventHandler) =>
            application.DocumentReloadingLatest += eventHandler;

        public static void SubscribeDocumentReloadedLatest(
            this ControlledApplication application,
            EventHandler<DocumentReloadedLatestEventArgs> eventHandler) =>
            application.DocumentReloadedLatest += eventHandler;
        
        public static void SubscribeDocumentReloadedLatest(
            this Application application,
            EventHandler<DocumentReloadedLatestEventArgs> eventHandler) =>
            application.DocumentReloadedLatest += eventHandler;

        public static void UnsubscribeDocumentReloadingLatest(
            this ControlledApplication application,
            EventHandler<DocumentReloadingLatestEventArgs> eventHandler) =>
            application.DocumentReloadingLatest -= eventHandler;
        
        public static void UnsubscribeDocumentReloadingLatest(
            this Application application,
            EventHandler<DocumentReloadingLatestEventArgs> eventHandler) =>
            application.DocumentReloadingLatest -= eventHandler;

        /// <summary>
        /// The name as it stands differs from the Reloading variant; callers must use
        /// UnsubscribeFromDocumentReloadedLatest.
        /// </summary>
        public static void UnsubscribeFromDocumentReloadedLatest(
            this ControlledApplication application,
            EventHandler<DocumentReloadedLatestEventArgs> eventHandler) =>
            application.DocumentReloadedLatest -= eventHandler;
        
        public static void UnsubscribeFromDocumentReloadedLatest(
            this Application application,
            EventHandler<DocumentReloadedLatestEventArgs> eventHandler) =>
            application.DocumentReloadedLatest -= eventHandler;

        #endregion
        
        #region Theme Handling

        /// <summary>
        /// Empty body, so onThemeChanged is never invoked.
        /// </summary>
        public static void SubscribeToThemeChanged(UIControlledApplication uiControlledApplication, Action onThemeChanged)
        {
        }
        
        #endregion
        
        /// <summary>
        /// A constant true that callers can check before using the override wrappers below.
        /// </summary>
        public static bool GraphicsOverridesSupported => true;

        /// <summary>
        /// The filter members below forward unchanged to View and ParameterFilterElement.
        /// </summary>
        public static IList<ElementId> GetOrderedFilters(this View view) =>
            view.GetOrderedFilters();

        public static bool GetIsFilterEnabled(this View view, ElementId filterElementId) =>
            view.GetIsFilterEnabled(filterElementId);

        public static ElementFilter GetElementFilter(this ParameterFilterElement parameterFilterElement) =>
            parameterFilterElement.GetElementFilter();

        /// <summary>
        /// Forwards to ProjectLocation with the given point.
        /// </summary>
        public static ProjectPosition GetProjectPosition(this ProjectLocation projectLocation, XYZ point) =>
            projectLocation.GetProjectPosition(point);

        public static SiteLocation GetSiteLocation(this ProjectLocation projectLocation) =>
            projectLocation.GetSiteLocation();

        /// <summary>
        /// The members from here on come in getter and setter pairs for the surface foreground and
        /// background pattern overrides. Each one forwards to the matching OverrideGraphicSettings
        /// member.
        /// </summary>
        public static bool GetIsSurfaceForegroundPatternVisible(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.IsSurfaceForegroundPatternVisible;

        public static void SetSurfaceForegroundPatternVisible(OverrideGraphicSettings graphicSettings, bool fillPatternVisible) =>
            graphicSettings.SetSurfaceForegroundPatternVisible(fillPatternVisible);

        /// <summary>
        /// The return type is nullable, but the value is passed straight through from
        /// SurfaceForegroundPatternId.
        /// </summary>
        public static ElementId? GetSurfaceForegroundPatternId(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.SurfaceForegroundPatternId;

        public static void SetSurfaceForegroundPatternId(OverrideGraphicSettings graphicSettings, ElementId fillPatternId) =>
            graphicSettings.SetSurfaceForegroundPatternId(fillPatternId);

        public static Color GetSurfaceForegroundPatternColor(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.SurfaceForegroundPatternColor;

        public static void SetSurfaceForegroundPatternColor(OverrideGraphicSettings graphicSettings, Color color) =>
            graphicSettings.SetSurfaceForegroundPatternColor(color);

        public static bool GetIsSurfaceBackgroundPatternVisible(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.IsSurfaceBackgroundPatternVisible;

        public static void SetSurfaceBackgroundPatternVisible(OverrideGraphicSettings graphicSettings, bool fillPatternVisible) =>
            graphicSettings.SetSurfaceBackgroundPatternVisible(fillPatternVisible);

        public static ElementId? GetSurfaceBackgroundPatternId(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.SurfaceBackgroundPatternId;

        public static void SetSurfaceBackgroundPatternId(OverrideGraphicSettings graphicSettings, ElementId fillPatternId) =>
            graphicSettings.SetSurfaceBackgroundPatternId(fillPatternId);

        public static Color GetSurfaceBackgroundPatternColor(OverrideGraphicSettings graphicSettings) =>
            graphicSettings.SurfaceBackgroundPatternColor;

        public static void SetSurfaceBackgroundPatternColor(OverrideGraphicSettings graphicSettings, Color color) =>
            graphicSettings.SetSurfaceBackgroundPatternColor(color);

        /// <summary>
        /// Static wrapper that resolves a category from an element id inside the given document.
        /// </summary>
        public static Category GetCategory(Document document, ElementId elementId) =>
            Category.GetCategory(document, elementId);

        /// <summary>
        /// Forwards Category.Id.
        /// </summary>
        public static ElementId GetId(this Category category) =>
            category.Id;
    }
}
