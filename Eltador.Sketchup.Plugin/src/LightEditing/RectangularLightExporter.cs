/*
 * Edits a rectangular light as a box between a center point and a target point, with the light
 * data set to a SketchupRectangularLight in the constructor. A SpotLightModel holds the center,
 * target, transform and rotation angle. The slider and orbit tools read that model through lambdas
 * and write edits back to it and to the host entity. Snapshots and drawing each check three
 * states: no center, center only, and center plus target.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;

#endregion

namespace LightEditing
{
  public class RectangularLightExporter : LightEditorBase
  {
    private readonly ToolHost _toolHost;
    private readonly ExportTarget _exportTarget;

    public RectangularLightExporter( ToolHost toolHost, ExportTarget exportTarget,
                                     LightShapeBuilder lightShapeBuilder )
      : base( lightShapeBuilder )
    {
      _toolHost = toolHost;
      _exportTarget = exportTarget;
      LightData = new SketchupRectangularLight();
    }

    /// <summary>
    /// Slider bounds for width and length, converted from 0.01 m and 3 m into model units.
    /// </summary>
    private static readonly double MinSize = UnitConverter.FromMeters( 0.01 );
    private static readonly double MaxSize = UnitConverter.FromMeters( 3.0 );

    private SpotLightModel Model { get; } = new SpotLightModel();

    protected override LightModelBase PlacementSource => Model;

    public override string LightName => StringTable.GetString2( 5571 );

    /// <summary>
    /// The cast holds because the constructor sets LightData to a SketchupRectangularLight.
    /// </summary>
    public SketchupRectangularLight Light => (SketchupRectangularLight) LightData;

    public override IEnumerable<InteractionTool> EnumerateLights()
    {
      return Model.EnumerateHandles( _toolHost, _exportTarget );
    }

    /// <summary>
    /// Yields the model's handles first, then a length slider on local Y, a width slider on local
    /// X, and a rotation orbit.
    /// </summary>
    public override IEnumerable<InteractionTool> EnumerateChildren()
    {
      foreach( InteractionTool handle in Model.EnumerateHandles( _toolHost, _exportTarget ) )
      {
        yield return handle;
      }

      // The transform and length are read through lambdas, so each use of the tool sees the
      // current model state rather than the values captured when the tool was created.
      yield return new AxisSliderTool( () => Model.GetTransform(),
                                       () => Light.Length,
                                       vec3.UnitY,
                                       MinSize,
                                       MaxSize,
                                       ( mat, length ) =>
                                       {
                                         // The new length is stored first, and then the slider's
                                         // matrix is reapplied to the host entity so it follows
                                         // the edit.
                                         Light.Length = length;
                                         Model.ApplyTransform( _toolHost.Entity, mat );
                                       } );

      yield return new AxisSliderTool( () => Model.GetTransform(),
                                       () => Light.Width,
                                       vec3.UnitX,
                                       MinSize,
                                       MaxSize,
                                       ( mat, width ) =>
                                       {
                                         Light.Width = width;
                                         Model.ApplyTransform( _toolHost.Entity, mat );
                                       } );

      // The orbit sits along local Y, offset by ComputeSpacing of the length, so it stays clear of
      // the light's edge.
      yield return new OrbitTool( () => Model.GetTransform(),
                                  () => vec3.UnitY * (float) ComputeSpacing( Light.Length ),
                                  () => Model.CenterTargetRotationAngle,
                                  angle => Model.CenterTargetRotationAngle = angle );
    }

    /// <summary>
    /// With no center it returns null; with a center only it falls back to the base light handle;
    /// otherwise it returns a box with the light's width and length, its depth set to the
    /// center-to-target distance, moved by the model transform.
    /// </summary>
    public override BoundsBuilder CreateSnapshot()
    {
      if( !Model.Center.HasValue )
      {
        return null;
      }

      if( !Model.Target.HasValue )
      {
        return BuildLightHandle();
      }

      vec3 direction = Model.Target.Value - Model.Center.Value;
      mat4 placement = Model.GetTransform();
      BoundsBuilder placementArgs = BoundsBuilder.FromDimensions( MeshFactory.CreateBoxTriangles( Light.Width,
                                                                                                   Light.Length,
                                                                                                   direction.Length ) );
      placementArgs.ApplyOffset( placement );
      return placementArgs;
    }

    public override void Initialize( Canvas canvas )
    {
      if( !Model.Center.HasValue )
      {
        return;
      }

      // With only a center placed, the base view geometry is drawn instead of the box.
      if( !Model.Target.HasValue )
      {
        UpdateViewGeometry( canvas );
        return;
      }

      vec3 center = Model.Center.Value;
      vec3 target = Model.Target.Value;

      canvas.DrawHandle( (dvec3) center, (dvec3) target );
      canvas.SetStyle( DrawStyle.Overlay );
      canvas.SetLineWidth( 1 );
      canvas.DrawLine( (dvec3) center, (dvec3) target );

      mat4 placement = Model.GetTransform();
      vec3 up = target - center;

      // Each local vertex is given w = 1 so the placement's translation applies, then reduced to
      // double xyz for the canvas.
      var outline = MeshFactory.CreatePyramidTriangles( Light.Width, Light.Length, up.Length )
                               .Select( x => (dvec3) ( placement * new vec4( x, 1 ) ).xyz ).ToArray();

      canvas.SetStyle( DrawStyle.Overlay );
      canvas.SetColor( MeshFactory.Gray );
      canvas.DrawOutline( outline );

      // Covers the same extent as the snapshot box, drawn as translucent yellow triangles over the
      // gray pyramid outline.
      var surface = MeshFactory.CreateBoxTriangles( Light.Width, Light.Length, up.Length )
                               .Select( x => (dvec3) ( placement * new vec4( x, 1 ) ).xyz ).ToArray();

      canvas.SetColor( MeshFactory.TranslucentYellow );
      canvas.DrawTriangles( surface );
    }

    /// <summary>
    /// Returns at least 15 and a quarter of the length beyond that. For example, 10 gives 15, 60
    /// gives 15 and 100 gives 25, so the result is continuous at 60.
    /// </summary>
    internal static double ComputeSpacing( double length )
    {
      if( length < 15 )
      {
        return 15;
      }

      return length / 4;
    }
  }
}
