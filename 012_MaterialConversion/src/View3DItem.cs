/*
 * Wraps one Revit 3D view together with a cached name and favorite flag. Reading sun settings,
 * filtering view elements and writing the favorite flag go through the injected task scheduler.
 * The constructor snapshots Name and IsFavorite. SetFavoriteAsync and RefreshAsync update that
 * cache and raise FavoriteChanged with the previous values. IsViewValid reports whether the
 * underlying API object is still usable.
 */
using System.Threading.Tasks;

using Autodesk.Revit.DB;

namespace MaterialConversion
{
    /// <summary>
    /// Wrapper class to encapsulate the Revit Api 3DView.
    /// </summary>
    public class View3DItem : IViewItem
    {
        #region Data
        private readonly SunPositionConverter m_SunPositionConverter;
        private readonly ViewFavoriteService m_ViewFavoriteService;
        private readonly ITaskScheduler m_TaskScheduler;
        private readonly Logger m_Logger;
        private readonly Autodesk.Revit.DB.View3D m_View3D;
        private readonly DocumentKey m_Document;
        #endregion

        #region Constructor
        public View3DItem(DocumentKey document, Autodesk.Revit.DB.View3D view3D, SunPositionConverter sunPositionConverter, ViewFavoriteService viewFavoriteService, ITaskScheduler taskScheduler, Logger logger)
        {
            m_SunPositionConverter = sunPositionConverter;
            m_ViewFavoriteService = viewFavoriteService;
            m_TaskScheduler = taskScheduler;
            m_Logger = logger;
            m_Document = document;
            m_View3D = view3D;
            // Name and IsFavorite are snapshots taken here, and they can drift from the view until
            // RefreshAsync or SetFavoriteAsync updates them.
            Name = View3D.Name;
            IsFavorite = m_ViewFavoriteService.IsFavorite(View3D);
        }
        #endregion

        #region Public Properties
        public Autodesk.Revit.DB.View3D View3D
        {
            get { return m_View3D; }
        }

        public DocumentKey Document
        {
            get { return m_Document; }
        }

        /// <summary>
        /// Name of the Api View3D.
        /// </summary>
        public string Name { get; private set; }

        public bool IsFavorite { get; private set; }
        #endregion

        #region Events
        public event ChangedHandler2<FavoriteChangedArgs> FavoriteChanged;
        #endregion

        #region Public Methods
        public async Task<SunPosition> LoadSunSettingsAsync()
        {
            return await m_TaskScheduler.RunAsync<SunPosition>(ReadSunSettings);
        }

        public async Task<ElementFilterResult> LoadViewDataAsync()
        {
            return await m_TaskScheduler.RunAsync<ElementFilterResult>(ReadViewData);
        }

        public async Task SetViewFavoriteAsync(Autodesk.Revit.DB.View3D view3D, bool favorite)
        {
            // This acts on the view passed in rather than the wrapped one, and it neither updates
            // IsFavorite nor raises FavoriteChanged.
            await m_TaskScheduler.RunAsync(() => m_ViewFavoriteService.SetFavorite(view3D, favorite));
        }

        public async Task SetFavoriteAsync(bool favorite)
        {
            // The check is against the cached flag, so a request matching it skips the scheduler
            // and the event, even if the view's real state differs.
            if (IsFavorite == favorite)
            {
                return;
            }

            // RunAsync<Task> yields a Task<Task>. The outer await waits for the scheduler to run
            // the lambda, and the inner await waits for the event dispatch to finish, so callers
            // resume only after the handlers have run.
            await await m_TaskScheduler.RunAsync<Task>(async () =>
            {
                m_ViewFavoriteService.SetFavorite(View3D, favorite);
                bool oldIsFavorite = IsFavorite;
                IsFavorite = favorite;
                // OldName is simply the current Name, because a favorite change never renames the
                // view.
                await EventDispatcher.RaiseAsync(FavoriteChanged, this, new FavoriteChangedArgs { OldIsFavorite = oldIsFavorite, OldName = Name }, m_Logger);
            });
        }

        public async Task RefreshAsync()
        {
            bool oldIsFavorite = IsFavorite;
            string oldName = Name;
            bool changed = false;

            // Both checks feed one event, so renaming a view and unfavoriting it raise
            // FavoriteChanged once, with both old values. Handlers compare them with the current
            // properties to see what changed.
            if (View3D.Name != Name)
            {
                Name = View3D.Name;
                changed = true;
            }

            bool isFavorite = m_ViewFavoriteService.IsFavorite(View3D);
            if (isFavorite != IsFavorite)
            {
                IsFavorite = isFavorite;
                changed = true;
            }

            if (!changed)
            {
                return;
            }

            await EventDispatcher.RaiseAsync(FavoriteChanged, this, new FavoriteChangedArgs { OldIsFavorite = oldIsFavorite, OldName = oldName }, m_Logger);
        }

        public bool IsViewValid()
        {
            return View3D.IsValidObject;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// This is invoked through the scheduler by LoadSunSettingsAsync, just as ReadViewData is
        /// by LoadViewDataAsync.
        /// </summary>
        private SunPosition ReadSunSettings()
        {
            return m_SunPositionConverter.ConvertSunAndShadow(View3D.SunAndShadowSettings);
        }

        private ElementFilterResult ReadViewData()
        {
            return ElementFilterHelper.FilterElements(View3D, true);
        }
        #endregion
    }
}
