/*
 * Lets the user drag a placeholder speaker mesh to a spot and then turns it into a sound component
 * at that spot. A child SnapDragTool reads and writes the position through GetPlacementPosition
 * and SetPlacementPosition, which share Model.Center with the bounds and drawing code. The
 * placeholder is drawn translucent while dragging. On release, a file dialog picks a sound file.
 * The tool is popped, then one operation builds the definition, saves the sound, adds faces,
 * places an instance and commits. If any step throws, the operation is aborted.
 */
using System;
using System.IO;
using System.Linq;
using GlmSharp;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
  public class ComponentImportTool : CompositeTool
  {
    private readonly MeshExporter _meshExporter;
    private readonly SoundXmlSerializer _serializer;
    private readonly FileDialog _fileDialog;
    private readonly ISoundEditor _soundEditor;
    private readonly CenterTransform _model = new CenterTransform();


    public ComponentImportTool(ToolHost host, ExportTarget exportTarget, IOperationQueue operationQueue, ILogger logger, MeshExporter meshExporter, SoundXmlSerializer serializer, FileDialog fileDialog, ISoundEditor soundEditor)
      : base(host, operationQueue, logger)
    {
      _meshExporter = meshExporter;
      _serializer = serializer;
      _fileDialog = fileDialog;
      _soundEditor = soundEditor;

      // The drag tool keeps no position of its own here; it goes through these two delegates, so
      // bounds and preview follow every drag update.
      var dragTool = new SnapDragTool(host, exportTarget, GetPlacementPosition, SetPlacementPosition);
      dragTool.Released += OnReleased;
      SetChildTools(new InteractionTool[] { dragTool });
      SetActiveTool(dragTool);
    }


    /// <summary>
    /// Shared template for both the preview and the imported sound; OnReleased sets SoundFile on a
    /// Clone of it, not on this instance.
    /// </summary>
    private static readonly SketchupSound BUILTIN_SPEAKER = new SketchupSound { Volume = 100, DistanceAtZeroVolume = 20, DistanceAtFullVolume = 1 };

    private CenterTransform Model
    {
      get { return _model; }
    }


    protected override void OnActivate()
    {
      Sketchup.SetStatusText(StringTable.GetString2(5922));
    }


    /// <summary>
    /// Returns null until a drag has set a center; after that, the speaker mesh bounds are
    /// translated to that center.
    /// </summary>
    protected override BoundsBuilder GetOwnBounds ()
    {
      if (Model.Center.HasValue)
      {
        BoundsBuilder builder = _meshExporter.CreateBounds(BUILTIN_SPEAKER);
        builder.Translate(Model.Center.Value);

        return builder;
      }
      return null;
    }

    protected override void OnDraw(Canvas canvas)
    {
      if (Model.Center.HasValue)
      {
        // Alpha 35 out of 255 keeps the yellow preview mostly see-through.
        canvas.SetColor(ColorFactory.Create(255, 255, 0, 35));
        vec3[] vertices = _meshExporter.ToTriangleList(_meshExporter.MeshFromSound(BUILTIN_SPEAKER));
        // With GlmSharp's column vectors, the rightmost matrix applies first: the canvas rotation,
        // then the model transform. Each float vertex gets w = 1 and is widened to double for
        // DrawTriangles.
        mat4 transform = Model.GetTransform() * SoundSourceTool.GetRotationMatrix(canvas);
        dvec3[] points = vertices.Select(v => (dvec3)(transform * new vec4(v, 1f)).xyz).ToArray();

        canvas.DrawTriangles(points);
      }
    }


    protected override void Reset()
    {
      Sketchup.Tools.PopTool();
    }


    private void OnReleased(object sender, EventArgs e)
    {
      string file = _fileDialog.ShowOpenDialog(null);
      // A cancelled dialog leaves the tool without creating anything.
      if (string.IsNullOrEmpty(file))
      {
        Sketchup.Tools.PopTool();
        return;
      }

      Log.Debug(Logger, string.Format(StringTable.GetString2(5953), Model.Center));

      SketchupModel tool = Sketchup.Tools;
      tool.PopTool();

      // If the operation cannot start, nothing has been created yet, so the exception is thrown
      // before the try block.
      if (!tool.StartOperation(StringTable.GetString2(6006), false)) throw new Exception(StringTable.GetString2(5520));
      try
      {
        EntityKey def = tool.CreateDefinition(StringTable.GetString2(6043) + Path.GetFileName(file));
        // The definition is marked to ignore scaling on every axis and to always turn toward the
        // camera.
        def.Behavior.NoScaleMask = DrawingBehaviorFlags.All;
        def.Behavior.AlwaysFaceCamera = true;
        SketchupSound mdl = BUILTIN_SPEAKER.Clone();
        mdl.SoundFile = file;
        // The sound settings are stored on the definition before its faces are filled from the
        // same sound's mesh.
        _serializer.SaveToEntity(def, mdl);
        Tuple<vec3[], int[]> speakerMesh = _meshExporter.MeshFromSound(mdl);
        def.Entities.ClearAndAddFaces(speakerMesh.Item1, speakerMesh.Item2);
        mat4 transformation = Model.GetTransform();
        ComponentInstance instance = tool.CreateInstance(def, transformation);
        bool commit = tool.CommitOperation();
        // The new instance is selected and the sound editor flagged only after the commit call.
        tool.Selection.Set((SketchupEntity)instance);
        _soundEditor.IsToolActive = true;
      }
      catch
      {
        // if this wasn't caught, Sketchup wouldn't be able to start another operation and every subsequent action would throw.
        tool.AbortOperation();
        // The bare throw keeps the original exception and stack after the abort.
        throw;
      }
    }

    private vec3? GetPlacementPosition()
    {
      return Model.Center;
    }

    private void SetPlacementPosition(vec3 position)
    {
      Model.Center = position;
    }
  }
}
