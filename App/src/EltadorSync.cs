/*
 * Keeps a camera family instance in the current Revit document and the camera reached through the
 * eltador sessions in step, in both directions. On each Idling pass, SyncCameraPosition reads the
 * external camera and, inside a transaction, moves the instance when the camera has moved beyond
 * tolerance. On DocumentChanged, the instance's placement is read back and sent to the camera.
 * Start, stop, model and settings notifications queue QueryExistingFamilyInstance on the
 * dispatcher, which rebinds or places the instance, or deletes camera instances when the feature
 * is disabled. The fields familyInstance and previousCameraParams are shared by all these paths,
 * and previousCameraParams holds the last value synced either way so a change is not echoed back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace App
{
    /// <summary>
    /// A simple watcher that tries to adapt the position of the family instance for the family component to represent the active camera position.
    /// </summary>
    public class EltadorSync
    {
        /// <summary>
        /// Shared by both sync directions as the IsNearlyEqual tolerance, so smaller moves are
        /// neither written to the document nor sent to the camera.
        /// </summary>
        public const float PositionTolerance = 0.01f;

        #region CONSTRUCTORS

        /// <summary>
        /// Handlers are attached at once, so events can arrive before any instance is bound; every
        /// path checks familyInstance for null first.
        /// </summary>
        public EltadorSync(IApiProvider eltador_, IViewTarget modelProvider, UIControlledApplication uiApplication_, IPropertySource eltadorSettingsProvider, ApplicationHost dispatcherService)
        {
            this.eltador = eltador_;
            this.modelProvider = modelProvider;
            this.uiApplication = uiApplication_;
            this.eltadorSettingsProvider = eltadorSettingsProvider;
            this.dispatcherService = dispatcherService;

            HookUp();
        }
        #endregion

        #region PROPERTIES

        public ElementId CameraElementId
        {
            // Null both before any instance is bound and after the bound element was deleted or
            // invalidated.
            get { return this.familyInstance == null || !this.familyInstance.IsValidObject ? null : this.familyInstance.Id; }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Detaches the Revit Idling and DocumentChanged handlers that HookUp attached.
        /// </summary>
        public void Unsubscribe()
        {
            this.uiApplication.Idling -= RaiseWithoutDelay;
            this.uiApplication.ControlledApplication.DocumentChanged -= OnDocumentChanged;
        }

        private void HookUp()
        {
            this.uiApplication.ControlledApplication.DocumentChanged += OnDocumentChanged;
            this.uiApplication.Idling += RaiseWithoutDelay;

            this.modelProvider.PropertyChanged += ModelProviderPropertyChanged;
            this.eltador.EltadorStarted += OnEltadorStarted;
            this.eltador.EltadorStopped += OnEltadorStopped;

            ((INotifyPropertyChanged)this.eltadorSettingsProvider).PropertyChanged += OnEltadorSettingsChanged;
        }

        /// <summary>
        /// While a sync succeeds, Revit is asked to raise Idling again straight away, so the camera
        /// is polled continuously; a false result leaves Revit's normal idling rate.
        /// </summary>
        private void RaiseWithoutDelay(object sender, IdlingEventArgs args)
        {
            if (SyncCameraPosition())
            {
                args.SetRaiseWithoutDelay();
            }
        }

        /// <summary>
        /// Returns true whenever camera parameters were read, even when nothing was written; false
        /// when disabled, unbound, without a session or on a failed read.
        /// </summary>
        private bool SyncCameraPosition()
        {
            if (!this.eltadorSettingsProvider.IsEnabled)
            {
                return false;
            }

            if (this.familyInstance == null || !this.familyInstance.IsValidObject)
            {
                return false;
            }

            using (var cameraSess = this.eltador.RequestCameraApiAccess())
            {
                if (cameraSess == null)
                {
                    return false;
                }

                CameraDefinitions.CameraParams camParams = default(CameraDefinitions.CameraParams);
                if (cameraSess.GetCameraParams(ref camParams) != FrameResult.Success)
                {
                    return false;
                }

                // Recording the new parameters before the commit means the DocumentChanged raised
                // by this transaction finds them nearly equal and does not send them back to the
                // camera.
                if (!this.previousCameraParams.HasValue || !this.previousCameraParams.Value.IsNearlyEqual(camParams, PositionTolerance))
                {
                    this.previousCameraParams = camParams;
                    // Revit only allows document changes inside an open transaction; without
                    // Commit the move is not kept.
                    using (var scopedSetup = new RevitTransaction(this.familyInstance.Document, EmbeddedStrings.GetString(13071)))
                    {
                        CameraFamilyManager.ApplyCameraParams(this.familyInstance, CameraTransforms.ToRevitTransform(camParams));
                        scopedSetup.Commit();
                    }
                }
            }

            return true;
        }

        private void ModelProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == EmbeddedStrings.GetString(7128))
            {
                var doc = this.modelProvider.CurrentDocument;
                if (doc != null)
                {
                    if (this.eltador.IsRunning)
                    {
                        // The document is captured now and the query runs later on the dispatcher,
                        // not inside this handler.
                        this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
                    }
                }
            }
        }

        /// <summary>
        /// Start and stop trigger the same query; IsEnabled, not the running state, decides whether
        /// an instance is placed or instances are deleted.
        /// </summary>
        private void OnEltadorStarted(object sender, EventArgs args)
        {
            var doc = this.modelProvider.CurrentDocument;
            if (doc == null)
            {
                return;
            }
            this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
        }

        private void OnEltadorStopped(object sender, EventArgs args)
        {
            var doc = this.modelProvider.CurrentDocument;
            if (doc == null)
            {
                return;
            }
            this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
        }

        /// <summary>
        /// An invalid document returns before the reset, so the previous binding is kept in that
        /// case.
        /// </summary>
        private void QueryExistingFamilyInstance(Document doc)
        {
            if (!doc.IsValidObject)
            {
                return;
            }

            // The binding is cleared first, so if no session or no camera read is available the
            // instance stays unbound and Idling sync returns false until the next query.
            this.familyInstance = null;
            this.previousCameraParams = null;


            CameraDefinitions.CameraParams camParams = default(CameraDefinitions.CameraParams);
            if (this.eltadorSettingsProvider.IsEnabled)
            {
                using (var cameraSess = this.eltador.RequestCameraApiAccess())
                {
                    if (cameraSess != null)
                    {
                         if (cameraSess.GetCameraParams(ref camParams) == FrameResult.Success)
                         {
                            var transform = CameraTransforms.ToRevitTransform(camParams);

                            // previousCameraParams is set to the same parameters, so the next
                            // Idling pass writes nothing unless the camera has moved since.
                            this.familyInstance = CameraFamilyManager.FindOrPlaceCamera(doc, transform);
                            this.previousCameraParams = camParams;
                        }
                    }
                }
            }
            else
            {
                // With the feature disabled, camera instances are removed and familyInstance stays
                // null.
                CameraFamilyManager.DeleteCameraInstances(doc);
            }
        }

        /// <summary>
        /// Re-queries only for one settings property, and only while running with a current
        /// document.
        /// </summary>
        private void OnEltadorSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == EmbeddedStrings.GetString(13098))
            {
                var doc = this.modelProvider.CurrentDocument;
                if (this.eltador.IsRunning && doc != null)
                {
                    this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
                }
            }
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            var doc = args.GetDocument();
            // Changes in any other open document are ignored.
            if (!doc.Equals(this.modelProvider.CurrentDocument))
            {
                return;
            }

            if (!this.eltador.IsRunning)
            {
                return;
            }

            // The bound instance was deleted or invalidated by this change, so a new one is
            // searched for or placed.
            if (this.familyInstance != null && !this.familyInstance.IsValidObject)
            {
                this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
                return;
            }

            // An added family instance that passes HasCameraName triggers a rebind.
            if (args.GetAddedElementIds(new ElementClassFilter(typeof(FamilyInstance))).Select(doc.GetElement).Any(CameraFamilyManager.HasCameraName))
            {
                this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
                return;
            }

            if (this.familyInstance == null)
            {
                return;
            }

            // An instance in the main model has no design option and is compared as
            // InvalidElementId; a mismatch with the active option triggers a rebind.
            if ((this.familyInstance.DesignOption?.Id ?? ElementId.InvalidElementId) != DesignOption.GetActiveDesignOptionId(doc))
            {
                this.dispatcherService.InvokeAsync(() => QueryExistingFamilyInstance(doc));
                return;
            }

            using (var cameraSess = this.eltador.RequestCameraApiAccess())
            {
                if (cameraSess == null)
                {
                    return;
                }

                // The instance may have been moved by the user; its placement is read back and
                // converted to camera parameters.
                var transform = CameraTransforms.FromRevitTransform(CameraFamilyManager.ReadCameraParams(this.familyInstance));
                if (this.previousCameraParams.HasValue && this.previousCameraParams.Value.IsNearlyEqual(transform, PositionTolerance))
                {
                    return;
                }

                // previousCameraParams changes only on success, so a failed set is tried again on
                // the next document change.
                if (cameraSess.SetCameraParams(transform, CameraMode.None) == FrameResult.Success)
                {
                    this.previousCameraParams = transform;
                }
            }
        }
        #endregion

        #region FIELDS

        private readonly UIControlledApplication uiApplication;
        private readonly IViewTarget modelProvider;
        private readonly IApiProvider eltador;
        private readonly IPropertySource eltadorSettingsProvider;
        private readonly ApplicationHost dispatcherService;
        private CameraDefinitions.CameraParams? previousCameraParams;
        private FamilyInstance familyInstance;
        #endregion
    }
}
