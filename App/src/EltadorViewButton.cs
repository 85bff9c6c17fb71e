namespace App
{
	using System;
	using System.Linq;
	using Autodesk.Revit.DB;
	using GlmSharp;
	using Microsoft.Practices.Unity;

	/// <summary>
	/// Toolbar button that saves the renderer's current camera as a new named 3D view; enabled only
	/// while the renderer is running.
	/// </summary>
	public class EltadorViewButton : IToggle<EltadorViewButton.ViewCreateCommand>
	{
		private readonly IApiProvider eltadorServices;

		public EltadorViewButton(IUnityContainer unityContainer, IApiProvider hubService)
			: base(unityContainer)
		{
			this.eltadorServices = hubService;
			this.Title = "Create Current View";
			this.HelpText = "Create a rendering of the current 3D view and save it as a new 3D view.";
			this.IconName = "new3dview";

			// Both start and stop events share one handler, since it just rereads IsRunning.
			this.eltadorServices.EltadorStarted += this.OnEltadorStateChange;
			this.eltadorServices.EltadorStopped += this.OnEltadorStateChange;

			// Called once here so the initial enabled state matches a renderer that was already
			// running before this button existed.
			this.OnEltadorStateChange(this, EventArgs.Empty);
		}

		private void OnEltadorStateChange(object _, EventArgs __)
		{
			this.IsEnabled = this.eltadorServices.IsRunning;
		}

		public class ViewCreateCommand : ExternalCommandBase
		{
			private const string ViewNamesPrefix = "Eltador View ";
			private readonly IViewTarget viewTarget;
			private readonly IRevitApplication logger;
			private readonly ActivityTracker activityTracker;
			private readonly ISunSettingsProvider mapLocationService;
			private readonly IApiProvider eltadorServices;
			private readonly IntPtr parentHwnd;
			private readonly DialogContext appDomainSynchronizationService;

			public ViewCreateCommand(IntPtr parentHwnd, IViewTarget viewTarget, DialogContext appDomainSynchronizationService, IApiProvider hubService, IRevitApplication logger, ActivityTracker activityTracker, ISunSettingsProvider mapLocationService)
			{
				this.parentHwnd = parentHwnd;
				this.viewTarget = viewTarget;
				this.appDomainSynchronizationService = appDomainSynchronizationService;
				this.eltadorServices = hubService;
				this.logger = logger;
				this.activityTracker = activityTracker;
				this.mapLocationService = mapLocationService;
			}

			public override bool CanExecute()
			{
				// Warns the user, but the return value still decides whether Execute runs.
				if (!this.eltadorServices.IsRunning)
				{
					this.logger.WarningDialog("Create Current View", "Create Current View requires Eltador to be running.");
				}

				return this.eltadorServices.IsRunning;
			}

			public override void Execute()
			{
				View3D currentView = this.viewTarget.CurrentView;
				if (currentView == null)
				{
					return;
				}

				Document document = currentView.Document;
				
				var dialog = new ViewNameDialog();
				dialog.ViewName = GetDefaultViewName(document);
				dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				new System.Windows.Interop.WindowInteropHelper(dialog).Owner = this.parentHwnd;
				// The dialog is shown while holding the synchronization context so the modal loop
				// runs in the expected app domain.
				using (this.appDomainSynchronizationService.Enter())
				{
					if (dialog.ShowDialog() != true)
					{
						return;
					}
				}

				// Everything below runs in one transaction; an early return leaves it uncommitted,
				// so the newly created view is not kept.
				using (this.activityTracker.BeginActivity())
				using (RevitTransaction transaction = new RevitTransaction(document, EmbeddedStrings.GetString(33857)))
				{
					View3D newView = ViewHelpers.CreateViewFromCamera(
						this.eltadorServices,
						document,
						ViewHelpers.ViewKind.Perspective);

					CameraDefinitions.DateParams dateParams = default(CameraDefinitions.DateParams);
					using (ApiAccess api = this.eltadorServices.RequestApiAccess())
					{
						// No API access means no sun data, so the view is abandoned rather than
						// saved with a default sun.
						if (api == null)
						{
							return;
						}
						api.Api.Eltador_GetDate(api.Instance, ref dateParams);
					}

					// Set view name.
					newView.ViewName = dialog.ViewName;
					// The template is cleared first so the sun, visibility and detail settings
					// below can be written, then the source template is restored afterwards.
					newView.ViewTemplateId = ElementId.InvalidElementId;

					// Set correct sun mode and sun direction.
					SunAndShadowSettings sunAndShadowSettings = newView.SunAndShadowSettings;
					if (sunAndShadowSettings != null)
					{
						sunAndShadowSettings.UsesGroundPlane = false;
						// Starts unshared so this view's sun can be set on its own; sharing is
						// copied from the source view further down.
						sunAndShadowSettings.SharesSettings = false;

						if (dateParams.sunMode == CameraDefinitions.SunMode.Dynamic)
						{
							sunAndShadowSettings.SunAndShadowType = SunAndShadowType.StillImage;

							// Hour is fractional and added to midnight, so 14.5 gives 14:30 local
							// time.
							DateTime localDateTime =
								new DateTime(dateParams.year, dateParams.month, dateParams.day, 0, 0, 0, DateTimeKind.Local) +
								TimeSpan.FromHours(dateParams.hour);

							sunAndShadowSettings.StartDateAndTime = localDateTime;
							sunAndShadowSettings.ActiveFrame = 1.0;
						}
						else
						{
							sunAndShadowSettings.SunAndShadowType = SunAndShadowType.Lighting;
							var sunDirectionRh = new vec3(
								dateParams.sunX,
								dateParams.sunY,
								dateParams.sunZ);

							// Normalized so that Asin of y yields an elevation angle.
							sunDirectionRh = sunDirectionRh.Normalized;

							float northdirection = this.mapLocationService.GetNorthDirection(document.ActiveProjectLocation);

							// Negative altitudes (sun below the horizon) are clamped to zero.
							sunAndShadowSettings.Altitude = Math.Max(0.0, Math.Asin(sunDirectionRh.y));
							// Angle from the -z axis toward +x, made relative to project north.
							// Example: direction (1,0,0) with north 0 gives π/2.
							double azimuth = Math.Atan2(sunDirectionRh.x, -sunDirectionRh.z)- northdirection;
							
							// Wraps into [0, 2π); a NaN from a zero-length direction falls to the
							// else branch and becomes 0.
							if (azimuth < 0.0)
							{
								azimuth += 2.0 * Math.PI;
							}
							else if (double.IsNaN(azimuth))
							{
								// Just to be safe.
								azimuth = 0.0;
							}

							sunAndShadowSettings.Azimuth = azimuth;
							sunAndShadowSettings.RelativeToView = false;
						}

						var originalSunSettings = currentView.SunAndShadowSettings;
						if (originalSunSettings != null)
						{
							sunAndShadowSettings.Visible = originalSunSettings.Visible;
							sunAndShadowSettings.SharesSettings = originalSunSettings.SharesSettings;
						}
						else
						{
							sunAndShadowSettings.Visible = false;
						}
					}

					// Specifically set some important parameters.
					SetParameter(currentView, newView, BuiltInParameter.VIEWER_SUN_STUDY);
					SetParameter(currentView, newView, BuiltInParameter.VIEWER_SHADOW_STUDY);

					// Set category visibility.
					foreach (Category category in document.Settings.Categories)
					{
						SetVisibilityForCategoryHierarchy(currentView, newView, category);
					}

					newView.DetailLevel = currentView.DetailLevel;
					// Restored last so the explicit copies above are made before the template
					// takes effect again.
					newView.ViewTemplateId = currentView.ViewTemplateId;

					// The section box is copied only when active; otherwise the new view keeps its
					// own default.
					if (currentView.IsSectionBoxActive)
					{
						newView.IsSectionBoxActive = true;
						newView.SetSectionBox(currentView.GetSectionBox());
					}

					transaction.Commit();
				}
			}

			/// <summary>
			/// Gets the default name for a new view.
			/// </summary>
			/// <param name="document">The Revit document in which to find new names.</param>
			private static string GetDefaultViewName(Document document)
			{
				// Finds the next free "Eltador View N". With "Eltador View 3" and "Eltador View
				// 7" present it returns 8; with none, 1. Names whose suffix is not an integer are
				// ignored.
				var namesOfViews = ViewHelpers.GetAllViews(document)
					.OfType<View3D>()
					.Where(view => !view.IsTemplate)
					.Select(view => view.ViewName)
					.ToList();

				int num = 1;
				foreach (string viewName in namesOfViews)
				{
					if (viewName.StartsWith(ViewNamesPrefix))
					{
						int currentNum;
						if (int.TryParse(viewName.Substring(ViewNamesPrefix.Length), out currentNum))
						{
							num = Math.Max(num, currentNum + 1);
						}
					}
				}

				return ViewNamesPrefix + num;
			}

			/// <summary>
			/// Copies the value of a built-in parameter from one element to another.
			/// </summary>
			/// <param name="fromElement">The element whose parameter value to read from.</param>
			/// <param name="toElement">The element whose parameter value to write to.</param>
			/// <param name="builtinParameter">The built-in parameter to read and write to.</param>
			private static void SetParameter(Element fromElement, Element toElement, BuiltInParameter builtinParameter)
			{
				Parameter fromParameter = fromElement.get_Parameter(builtinParameter);
				Parameter toParameter = toElement.get_Parameter(builtinParameter);
				if (fromParameter == null || toParameter == null)
				{
					return;
				}

				// Read-only targets and unsupported storage types are skipped silently rather than
				// failing the transaction.
				if (toParameter.IsReadOnly)
				{
					return;
				}

				switch (fromParameter.StorageType)
				{
					case Autodesk.Revit.DB.StorageType.Double:
						toParameter.Set(fromParameter.AsDouble());
						break;
					case Autodesk.Revit.DB.StorageType.ElementId:
						toParameter.Set(fromParameter.AsElementId());
						break;
					case Autodesk.Revit.DB.StorageType.Integer:
						toParameter.Set(fromParameter.AsInteger());
						break;
					case Autodesk.Revit.DB.StorageType.String:
						toParameter.Set(fromParameter.AsString());
						break;
					default:
						break;
				}
			}

			/// <summary>
			/// Copies visibility information for a category hierarchy from one view to another.
			/// </summary>
			/// <param name="fromView">The view whose setting to read from.</param>
			/// <param name="toView">The view whose setting to write to.</param>
			/// <param name="category">The category (or subcategory) to read and write visibility for.</param>
			private static void SetVisibilityForCategoryHierarchy(View fromView, View toView, Category category)
			{
				// We are not interested in informational categories (like Cameras, in /Div/ etc.)
				if (category.CategoryType == CategoryType.Internal || category.CategoryType == CategoryType.Invalid)
				{
					return;
				}

				// We are also not interested in categories that do not allow a permanent visibility toggle (like Lights).
				if (!category.get_AllowsVisibilityControl(toView))
				{
					return;
				}

				CategoryVisibility views = ViewRegistry.Views;
				bool visibility = views.GetVisibility(fromView, category);
				views.SetVisibility(toView, category, visibility);

				// Recurses so every subcategory's visibility is copied as well.
				foreach (Category subCategory in category.SubCategories)
				{
					SetVisibilityForCategoryHierarchy(fromView, toView, subCategory);
				}
			}
		}
	}
}
