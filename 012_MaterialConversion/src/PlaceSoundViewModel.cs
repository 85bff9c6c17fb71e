using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static Eltador.Localization.Revit;

namespace MaterialConversion
{
  /// <summary>
  /// Viewmodel for the placement of sounds in Revit.
  /// </summary>
  public class PlacePointCommand
  {
    private readonly UIApplication UIApp_;
    private readonly Logger Logger_;
    private readonly RevitHelper RevitHelper_;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlacePointCommand"/> class.
    /// </summary>
    /// <param name="uiApp">The UI application.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="revitHelper">The helper used to pick points.</param>
    public PlacePointCommand(UIApplication uiApp, Logger logger, RevitHelper revitHelper)
    {
      this.UIApp_ = uiApp;
      this.Logger_ = logger;
      this.RevitHelper_ = revitHelper;
    }

    /// <summary>
    /// Method that gets the work plane selector operation.
    /// </summary>
    /// <returns>The work plane selector operation.</returns>
    public PickResult GetWorkPlaneSelector()
    {
      UIDocument uiDoc = this.UIApp_.ActiveUIDocument;
      // The 2.0f is passed through to PickPlanarPoint unchanged; its meaning rests with
      // RevitHelper.
      PickOutcome prompt = this.RevitHelper_.PickPlanarPoint(uiDoc, 2.0f);
      //Check if the process was canceled
      if (prompt.Canceled)
      {
        return null;
      }
      //Check if the prompT ended in failure
      if (!prompt.Success)
      {
        // A failed pick is logged as a warning rather than thrown, and callers see null in both
        // cases.
        Log2.Warning(this.Logger_, StringResources.ReadString(3132));
        return null;
      }
      // No Level is set on this path, so Level stays null for points from the planar picker.
      return new PlacementPoint(uiDoc.Document, prompt.Point);
    }

    /// <summary>
    /// Method that gets the work plane.
    /// </summary>
    /// <returns>The work plane.</returns>
    public PickResult PickPointWithLevel()
    {
      try
      {
        UIDocument uiDoc = this.UIApp_.ActiveUIDocument;
        // PickPoint picks on the active work plane and throws InvalidOperationException when the
        // view has none.
        XYZ point = uiDoc.Selection.PickPoint(Commands_PlaceSound_HelpText);
        // GenLevel is null for views that are not tied to a level, such as 3D views, so Level may
        // be null.
        Level level = uiDoc.ActiveView.GenLevel;
        return new PlacementPoint(uiDoc.Document, point) { Level = level };
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        // Pressing Escape during the pick lands here and yields null, as the planar picker does.
        return null;
      }
      catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
      {
        // Wrapped with the no-work-plane text so the caller can show why picking was impossible;
        // the original exception is kept as the inner exception.
        throw new Exception("InvalidOperation: " + Commands_PlaceSound_NoWorkPlane_Body, ex);
      }
    }

  }

  /// <summary>
  /// Placement operation where the work plane has been created by the user.
  /// </summary>
  public class PlacementPoint : PickResult
  {
    private readonly Document Document_;
    private readonly XYZ Position_;
    /// <summary>
    /// Not readonly, so the level can be set after construction through an object initializer.
    /// </summary>
    private Level Level_;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlacementPoint"/> class.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="point">The point.</param>
    public PlacementPoint(Document document, XYZ point)
    {
      this.Document_ = document;
      this.Position_ = point;
    }

    /// <summary>
    /// Gets the document.
    /// </summary>
    public Document Document
    {
      get { return this.Document_; }
    }

    /// <summary>
    /// Gets the position.
    /// </summary>
    public XYZ Position
    {
      get { return this.Position_; }
    }

    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    public Level Level
    {
      get { return this.Level_; }
      set { this.Level_ = value; }
    }
  }
}
