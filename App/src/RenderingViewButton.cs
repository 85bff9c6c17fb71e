/*
 * Provides a toolbar toggle and the command it runs. The toggle's enabled state follows both the
 * view service's screenshot flag and whether Eltador is running. The command captures an image
 * through the save dialog. Then, on the Revit thread, it stores the image as an image view named
 * after the current view and deletes the image file.
 */
namespace App
{
	using System;
	using System.IO;
	using Autodesk.Revit.DB;
	using Microsoft.Practices.Unity;

	public class RenderingViewButton : IToggle<RenderingViewButton.SaveRenderingCommand>
	{
		private const string HelpTextTemplateEnabled = "Create a rendering of the current Eltador view and save it as a Rendering View.";
		private const string HelpTextTemplateDisabled = "Current Eltador view is not a perspective View.";
		private readonly IApiProvider eltadorServices;
		private readonly ModuleCatalog viewService;

		public RenderingViewButton(IUnityContainer unityContainer, IApiProvider hubService, ModuleCatalog viewService)
			: base(unityContainer)
		{
			this.eltadorServices = hubService;
			this.viewService = viewService;
			this.Title = "Create Current 3D Rendering View";
			this.IconName = "screenshot";

			this.viewService.PropertyChanged += this.UpdateState;
			this.eltadorServices.EltadorStarted += this.UpdateState;
			this.eltadorServices.EltadorStopped += this.UpdateState;

			this.UpdateState(this, EventArgs.Empty);
		}

		/// <summary>
		/// Runs once from the constructor and again on each property change or Eltador start or
		/// stop. The button is enabled only when both conditions hold, while the help text depends
		/// on the screenshot flag alone.
		/// </summary>
		public void UpdateState(object _, EventArgs __)
		{
			bool isProjectionButtonClickable = this.viewService.IsScreenshotButtonClickable;
			this.IsEnabled = isProjectionButtonClickable && this.eltadorServices.IsRunning;
			this.HelpText = isProjectionButtonClickable ? HelpTextTemplateEnabled : HelpTextTemplateDisabled;
		}

		public class SaveRenderingCommand : ExternalCommandBase
		{
			private readonly IViewTarget viewTarget;
			private readonly ApplicationHost dispatcher;
			private readonly ActivityTracker activityTracker;
			private readonly IFileSaveDialog fileSaveDialog;

			public SaveRenderingCommand(IFileSaveDialog fileSaveDialog, IViewTarget viewTarget, ApplicationHost dispatcher, ActivityTracker activityTracker)
			{
				this.fileSaveDialog = fileSaveDialog;
				this.viewTarget = viewTarget;
				this.dispatcher = dispatcher;
				this.activityTracker = activityTracker;
			}

			public override void Execute()
			{
				Document document = this.viewTarget.CurrentDocument;
				if (document == null)
				{
					return;
				}

				string viewNameRaw = this.viewTarget.CurrentViewNameRaw;
				string viewName = DocumentHelper.RemoveInvalidChars(viewNameRaw);

				// The document and cleaned view name are captured before the asynchronous capture,
				// and the resulting image path is handed to the dispatcher so the view is created
				// on the Revit thread.
				this.fileSaveDialog.Capture(false, true, imageFilePath =>
					this.dispatcher.DispatchImageToRevitThread(() =>
					{
						// The document may have been closed while the capture ran; in that case no
						// view is created.
						if (!document.IsValidObject)
						{
							return;
						}

						using (this.activityTracker.BeginActivity())
						{
							using (var transaction = new RevitTransaction(document, "Eltador - Create Rendering Image"))
							{
								View rv = ImageView.Create(document, imageFilePath);
								// With view "Level 1" and a capture at 14:05:09, the name ends in
								// "Level 1 at" followed by the date and "14-05-09", with hyphens
								// in place of colons.
								rv.ViewName =
									string.Format("Rendering View {0} at {1:yyyy-MM-dd HH-mm-ss}", viewName, DateTime.Now);
								transaction.Commit();
							}
						}

						// The image file is deleted only after the transaction block has ended, so
						// ImageView.Create has already read it.
						File.Delete(imageFilePath);
					}));
			}
		}
	}
}
