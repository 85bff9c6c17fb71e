/*
 * Lets the user pick a point on a face in the active document and places a family instance there
 * through the family loader. If no point is picked, a warning is logged and nothing is placed. Any
 * exception thrown while picking or placing shows a warning dialog with the exception text and is
 * logged at error level.
 */
namespace App
{
	using System;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;

	public class PlaceRenderCommand : ExternalCommandBase
	{
		private readonly IRevitApplication logger;
		private readonly UIApplication uiApplication;
		private readonly ILogger2 logSink;
		private readonly FamilyLoader familyLoader;

		public PlaceRenderCommand(IRevitApplication logger, ILogger2 logSink, UIApplication uiApplication, FamilyLoader familyLoader)
		{
			this.logger = logger;
			this.uiApplication = uiApplication;
			this.familyLoader = familyLoader;
			this.logSink = logSink;
		}

		public override void Execute()
		{
			try
			{
				UIDocument uiDocument = this.uiApplication.ActiveUIDocument;
				XYZ point;
				if (!DocumentHelper.PickFaceOffsetPoint(uiDocument, 2f, out point))
				{
					LogWriter.LogWarning(this.logSink, EmbeddedStrings.GetString(31593));
					return;
				}

				this.familyLoader.PlaceFamilyInstance(uiDocument.Document, point, null);
			}
			catch (Exception exception)
			{
				this.logger.WarningDialog(EmbeddedStrings.GetString(31519), EmbeddedStrings.GetString(31574) + exception);
				LogWriter.LogException(this.logSink, exception, null, LogLevel.Error);
			}
		}
	}
}
