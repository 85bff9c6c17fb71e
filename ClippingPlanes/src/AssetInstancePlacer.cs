/*
 * Places asset definitions into the active Rhino document each time the asset source raises its
 * selection event. The user picks a surface, then a point constrained to it, and a mesh built from
 * the asset outline becomes a block definition inserted at that point inside one undo record.
 * Coordinates move between a Y-up metre space (GlmSharp vectors) and Rhino's Z-up model units:
 * ToRhinoPoints maps points into the model, and ScaleToModelUnits composes the opposite axis and
 * unit change into a matrix. The asset id is written as a user string on the mesh, which
 * TryGetAssetId reads back from mesh objects.
 */
using System;
namespace ClippingPlanes
{
  using Eltador.Assets;
  using GlmSharp;
  using Rhino;
  using Rhino.Commands;
  using Rhino.Display;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using Rhino.Input;
  using Rhino.Input.Custom;
  using System.Linq;
  using System.Collections.Generic;
    
  public class AssetInstancePlacer
  {
    readonly ExportContext messageSink;
    readonly IAssetSource assetSource;
    
    
    public AssetInstancePlacer(ExportContext messageSink, IAssetSource assetSource)
    {
      this.messageSink = messageSink;
      this.assetSource = assetSource;
      // Every AssetSelected event runs the full interactive placement through OnAssetSelected.
      this.assetSource.AssetSelected += new EventHandler<AssetChangedEventArgs>(OnAssetSelected);
    }
    
    
    public void PlaceAsset(AssetDefinition definition)
    {
      ObjRef objRef;
      if (RhinoGet.GetOneObject(Strings.Get(208), true, ObjectType.Surface, out objRef) != Result.Success)
      {
        return;
      }
      GetPoint getPoint = new GetPoint();
      if (objRef != null)
      {
        Surface surface = objRef.Surface();
        // Passing false keeps the picked point on the chosen surface.
        getPoint.Constrain(surface, false);
      }
      RhinoApp.SetCommandPrompt(Strings.Get(372));
      if (getPoint.Get(true) != GetResult.Point)
      {
        return;
      }
      try
      {
        RhinoDoc doc = RhinoDoc.ActiveDoc;
        // A unique name is needed because the instance definition table is keyed by name.
        string name = MakeUniqueName(doc, definition.Name);
        uint undoRecord = doc.BeginUndoRecord(string.Format(Strings.Get(453), name));
        Point3d point = getPoint.Point();
        Mesh mesh = new Mesh();
        mesh.Vertices.AddVertices(ToRhinoPoints(doc, definition.Outline.Points));
        int[] indices = definition.Outline.TriangleIndices;
        // Indices come in triples, one triangle each, so their count must be a multiple of three
        // or indices[i + 2] overruns.
        for (int i = 0; i < indices.Length; i += 3)
        {
          mesh.Faces.AddFace(indices[i], indices[i + 1], indices[i + 2]);
        }
        mesh.SetUserString(Strings.Get(478), definition.Id.ToString());
        // The definition's base point is the origin, so translating by the picked point puts the
        // mesh's origin exactly on it.
        int definitionIndex = doc.InstanceDefinitions.Add(name, string.Empty, Point3d.Origin, mesh, new ObjectAttributes());
        doc.Objects.AddInstanceObject(definitionIndex, Transform.Translation(point.X, point.Y, point.Z));
        doc.EndUndoRecord(undoRecord);
        // Views are redrawn explicitly only on Rhino versions before 6.
        if (RhinoApp.Version.Major < 6)
        {
          RedrawViews(doc);
        }
        return;
      }
      catch (Exception ex)
      {
        messageSink.ShowMessage(Strings.Get(511), string.Format(Strings.Get(556), Strings.Get(511), ex.Message));
        return;
      }
      finally
      {
        // Re-enables the asset source whether placement succeeded or threw.
        assetSource.SetEnabled(true);
      }
    }
    
    
    private void RedrawViews(RhinoDoc doc)
    {
      // If a view is maximized only it is redrawn; otherwise every view is.
      RhinoView maximizedView = doc.Views.FirstOrDefault(view => view.Maximized);
      if (maximizedView != null)
      {
        maximizedView.Redraw();
        return;
      }
      foreach (RhinoView view in doc.Views)
      {
        view.Redraw();
      }
    }
    
    
    public mat4 ScaleToModelUnits(mat4 matrix)
    {
      // Factor from metres to model units, e.g. 1000 when the model is in millimetres.
      double scale = RhinoMath.UnitScale(UnitSystem.Meters, RhinoDoc.ActiveDoc.ModelUnitSystem);
      return matrix * (new mat4(vec3.UnitX, vec3.UnitZ, -vec3.UnitY) * mat4.Scale((float) scale));
    }
    
    
    public bool TryGetAssetId(RhinoObject rhinoObject, out Guid assetId)
    {
      MeshObject meshObject = rhinoObject as MeshObject;
      if (meshObject != null)
      {
        string value = meshObject.Geometry.GetUserString(Strings.Get(478));
        if (!string.IsNullOrWhiteSpace(value))
        {
          // A malformed stored value makes TryParse return false with an empty Guid.
          return Guid.TryParse(value, out assetId);
        }
      }
      assetId = Guid.Empty;
      return false;
    }
    
    
    private void OnAssetSelected(object sender, AssetChangedEventArgs e)
    {
      PlaceAsset(e.Definition);
    }
    
    
    internal static string MakeUniqueName(RhinoDoc doc, string name)
    {
      int counter = 0;
      string candidateName = name;
      while (true)
      {
        if (doc.InstanceDefinitions.All(definition => definition.Name != candidateName))
        {
          return candidateName;
        }
        // While the name is taken, the counter rises 1, 2, … and is combined with the original
        // name, not the previous candidate.
        candidateName = string.Format(Strings.Get(571), name, ++counter);
      }
    }
    
    
    internal static List<Point3d> ToRhinoPoints(RhinoDoc doc, vec3[] points)
    {
      // For a millimetre model this is 0.001, so dividing multiplies by 1000: point (1, 2, 3)
      // becomes (1, -3, 2) and then (1000, -3000, 2000).
      double unitScale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
      return points.Select(point => new Point3d(new Vector3d(point.x, -point.z, point.y) / unitScale)).ToList();
    }
  }
}
