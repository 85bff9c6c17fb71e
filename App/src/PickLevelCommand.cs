/*
 * Lets the user pick a point in the active Revit document and places a family instance there on
 * the active view's level through FamilyLoader. Other failures are sent to the event log and the
 * logger.
 */
namespace App
{
  using System;

  using Autodesk.Revit.UI;

  public class PickLevelCommand : ExternalCommandBase
  {
    private readonly IRevitApplication logConsumer;
    private readonly UIApplication revitUiApplication;
    private readonly ILogger2 logger;
    private readonly FamilyLoader familyLoader;

    public PickLevelCommand(IRevitApplication logConsumer, ILogger2 logger, UIApplication revitUiApplication, FamilyLoader familyLoader)
    {
      this.logConsumer = logConsumer;
      this.revitUiApplication = revitUiApplication;
      this.familyLoader = familyLoader;
      this.logger = logger;
    }

    public override void Execute()
    {
      try
      {
        var uiDocument = this.revitUiApplication.ActiveUIDocument;
        var ptBase = uiDocument.Selection.PickPoint(EmbeddedStrings.GetString(31221));
        // GenLevel is the level tied to the active view; views without one, such as 3D views, give
        // null, which is passed on unchanged.
        var level = uiDocument.ActiveView.GenLevel;
        this.familyLoader.PlaceFamilyInstance(uiDocument.Document, ptBase, level);
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        // .. ignore this case, when the user has aborted the selection
      }
      catch (Autodesk.Revit.Exceptions.InvalidOperationException ioEx)
      {
        // These Revit-specific handlers must stay ahead of the general Exception handler, which
        // would otherwise catch them first.
        this.logConsumer.LogEvent(EmbeddedStrings.GetString(31332), EmbeddedStrings.GetString(31377));
        LogWriter.LogException(this.logger, ioEx, null, LogLevel.Error);
      }
      catch (Exception ex)
      {
        this.logConsumer.LogEvent(EmbeddedStrings.GetString(31519), EmbeddedStrings.GetString(31574) + ex);
        LogWriter.LogException(this.logger, ex, null, LogLevel.Error);
      }
    }
  }
}
