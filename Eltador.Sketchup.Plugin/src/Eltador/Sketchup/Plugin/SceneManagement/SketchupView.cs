/*
 * Represents one SketchUp page as a CAD view. Each query runs its work on the CAD dispatcher and
 * calls VerifyAccess before touching the page. Camera, sun and section-plane queries return null
 * when the page does not store that aspect, and GetViewSectionPlanesAsync turns those results into
 * renderer section-plane settings. Reading a section plane briefly selects this page with
 * observers paused, then moves the selection to a throwaway page and erases it. Exporting builds a
 * separate world tree from the shared root, applies this page's hidden entities and layers to it,
 * and pairs it with a snapshot of the materials.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.WorldExport;
using ExportedWorld = Eltador.Cad.ExportedWorld.ExportedWorld;

namespace Eltador.Sketchup.Plugin.SceneManagement
{
    /// <summary>
    /// Implementation of the ICadView.
    /// </summary>
    public sealed class SketchupView : ISketchupView
    {
        private readonly ICadDispatcher _dispatcher;
        private readonly ISketchupViewParser _viewParser;
        private readonly ISketchupShadowInfoParser _shadowInfoParser;
        private readonly SketchupSectionPlaneParser _sectionPlaneParser;
        private readonly IModifiableWorldTree _modifiableWorldTree;
        private readonly IModifiableMaterialsCollection _modifiableMaterials;
        private readonly CurrentRenderingStateProvider _renderingStateProvider;
        private readonly NativeViewEditor _nativeViewEditor;
        /// <summary>
        /// Used for the access check in VerifyAccess and as the model whose pages and rendering
        /// options GetSectionPlaneAsync changes.
        /// </summary>
        private readonly SketchupDocument _document;

        /// <summary>
        /// Creates a new instance of the <see cref="SketchupView"/> class.
        /// </summary>
        /// <param name="page">The page which this instance represents.</param>
        /// <param name="document">The document which should own this view.</param>
        /// <param name="dispatcher"></param>
        /// <param name="viewParser"></param>
        /// <param name="shadowInfoParser"></param>
        /// <param name="sectionPlaneParser"></param>
        /// <param name="modifiableWorldTree"></param>
        /// <param name="modifiableMaterials"></param>
        /// <param name="renderingStateProvider"></param>
        /// <param name="nativeViewEditor"></param>
        public SketchupView(IPage page, SketchupDocument document,
                            ICadDispatcher dispatcher,
                            ISketchupViewParser viewParser,
                            ISketchupShadowInfoParser shadowInfoParser,
                            SketchupSectionPlaneParser sectionPlaneParser,
                            IModifiableWorldTree modifiableWorldTree,
                            IModifiableMaterialsCollection modifiableMaterials,
                            CurrentRenderingStateProvider renderingStateProvider,
                            NativeViewEditor nativeViewEditor)
        {
            _document = document;
            _dispatcher = dispatcher;
            _viewParser = viewParser;
            _shadowInfoParser = shadowInfoParser;
            _sectionPlaneParser = sectionPlaneParser;
            _modifiableWorldTree = modifiableWorldTree;
            _modifiableMaterials = modifiableMaterials;
            _renderingStateProvider = renderingStateProvider;
            _nativeViewEditor = nativeViewEditor;

            // Name is copied from the page once, here. Renaming the page later does not update it,
            // and setting Name does not rename the page.
            Page = page;
            Name = page.Name;

        }


        /// <summary>
        /// Gets the <see cref="IPage"></see> object which this instance represents.
        /// </summary>
        public IPage Page { get; }

        /// <summary>
        /// Gets the <see cref="ICadDocument"/> which owns this instance.
        /// </summary>
        public ICadDocument Document => _document;

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
#pragma warning disable 1998
        public async Task<ViewProperty[]> GetLockedPropertiesAsync() =>
            await _dispatcher.InvokeAsync(() =>
            {
                // An empty array means that no view property is locked. VerifyAccess throws first
                // if the document is not accessible or the page was deleted.
                VerifyAccess();
                return new ViewProperty[] { };
            });
#pragma warning restore 1998

        /// <inheritdoc />
        public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties) =>
            await _dispatcher.InvokeAsync(() =>
            {
                VerifyAccess();
                // Only the name, camera and sun position are passed on. The editor's per-property
                // results are returned unchanged.
                return _nativeViewEditor.ModifyNativeView(Page, viewProperties.Name, viewProperties.Camera, viewProperties.SunPosition);
            });

        /// <inheritdoc />
        public async Task<Cad.Views.Camera> GetCameraAsync() => await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            // A page that does not store a camera gives null rather than the model's current
            // camera.
            if (Page.UseCamera == false)
            {
                return null;
            }

            var model = Page.Model;
            // The page's camera is parsed together with the active view of the page's model.
            return _viewParser.ParseCamera(Page.Camera, model.ActiveView);
        });

        /// <inheritdoc />
        public async Task<SunPosition> GetSunPositionAsync() => await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            if (Page.UseShadowInfo == false)
            {
                // Null means that the page does not store shadow information.
                return null;
            }

            return _shadowInfoParser.ParseSunPosition(Page.ShadowInfo);
        });

        /// <inheritdoc />
        public async Task<Cad.Views.SectionPlane> GetSectionPlaneAsync() => await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            if (Page.UseSectionPlanes == false)
            {
                // Null means that the page stores no section-plane state.
                // GetViewSectionPlanesAsync maps this to NoAssociatedSectionPlanes.
                return null;
            }

            IModel model = _document.Model;
            if (model.RenderingOptions.DisplaySectionCuts == false)
            {
                return new NoSectionPlane();
            }

            // If there is no current session, the using block gets null and no observers are
            // disabled. Otherwise the page switches below run without observer callbacks.
            using (_renderingStateProvider.CurrentState.Session?.DisableObservers())
            {
                // The page's own transition time is saved here so that the finally block can
                // restore it.
                double currentTransitionTime = Page.TransitionTime;
                // This name is the one SketchupViews.IsIgnored skips, so the temporary page never
                // becomes a view.
                IPage tempPage = model.Pages.AddPage("__Eltador_BatchRendering_Page");
                try
                {
                    // Set transition Time to zero, this can cause problems with section planes
                    Page.TransitionTime = 0;
                    // Selecting the page applies its section state to the model, which is where
                    // the parser reads the active section plane from.
                    model.Pages.SelectedPage = Page;
                    return _sectionPlaneParser.ParseActiveSectionPlane(model);
                }
                finally
                {
                    // Restore selected page
                    Page.TransitionTime = currentTransitionTime;
                    // The temporary page also gets a zero transition, so switching to it is
                    // immediate. It is selected and then erased, which leaves this page no longer
                    // selected.
                    tempPage.TransitionTime = 0;
                    model.Pages.SelectedPage = tempPage;
                    model.Pages.ErasePage(tempPage);
                }
            }
        });

        /// <summary>
        /// The page's section plane as the renderer takes it: a page that stores none follows the global
        /// section planes, a page without a cut shows no clipping.
        /// </summary>
        public async Task<ViewSectionPlanes> GetViewSectionPlanesAsync() => await GetSectionPlaneAsync() switch
        {
            null => ViewSectionPlanes.NoAssociatedSectionPlanes,
            ExplicitSectionPlane plane => ViewSectionPlanes.CreateFromSectionPlanes(plane.SectionPlane),
            _ => ViewSectionPlanes.CreateFromSectionPlanes()
        };

        /// <inheritdoc />
        public async Task<Cad.FlatWorld.IFlatWorldHandle> ExportWorldAsync(Cad.IExportProgress exportProgress) => new Cad.FlatWorld.FlatWorldHandle(await _dispatcher.InvokeAsync(() =>
       {
           VerifyAccess();
           ModifiableWorldTree modifiableWorldTree = new ModifiableWorldTree();
           // Hidden state is applied to this new tree and not to _modifiableWorldTree, so
           // exporting one page does not change the shared tree.
           modifiableWorldTree.Set(_modifiableWorldTree.RootInstance);

           // Each of these is null when the page does not store that kind of visibility. Entities
           // and objects both come from HiddenEntities and differ only in the flag that gates
           // them. Layer folders follow the hidden-layers flag.
           IEntity[] hiddenEntities = Page.UseHiddenGeometry ? Page.HiddenEntities : null;
           IEntity[] hiddenObjects = Page.UseHiddenObjects ? Page.HiddenEntities : null;
           ILayer[] hiddenLayers = Page.UseHiddenLayers ? Page.HiddenLayers : null;
           ILayerFolder[] hiddenLayerFolders = Page.UseHiddenLayers ? Page.HiddenLayerFolders : null;

           VisibilityUpdater.SetHiddenEntitiesAndLayers(modifiableWorldTree, hiddenEntities, hiddenObjects, hiddenLayers, hiddenLayerFolders);

           // Materials are taken as a snapshot at export time, paired with the page-filtered
           // geometry.
           return new ExportedWorld()
           {
               Geometry = modifiableWorldTree.RootInstance,
               Materials = _modifiableMaterials.CreateSnapshot()
           };
       }), new Cad.FlatWorld.FlatWorldContext());

        /// <inheritdoc />
        public void VerifyAccess()
        {
            // The document check runs first. A deleted page then raises ObjectInvalidException
            // carrying this view.
            _document.VerifyAccess();
            if (Page.IsDeleted)
            {
                throw new Cad.ObjectInvalidException(this);
            }
        }
    }
}
