/*
 * Edits a point light: the constructor installs a SketchupPointLight as the light data, and a
 * CenterTransform model supplies placement. The same Animate call on that model provides both the
 * light handles and the child handles. Both snapshots and drawing wait until the model has a
 * center.
 */
#region

using System.Collections.Generic;
using Eltador.Sketchup.Plugin.Export;

#endregion

namespace LightEditing
{
  public class PointLightExporter : LightEditorBase
  {
    private readonly ToolHost _toolHost;
    private readonly ExportTarget _exportTarget;

    public PointLightExporter( ToolHost toolHost, ExportTarget exportTarget,
      LightShapeBuilder lightShapeBuilder )
      : base( lightShapeBuilder )
    {
      _toolHost = toolHost;
      _exportTarget = exportTarget;
      LightData = new SketchupPointLight();
    }

    public override string LightName => StringTable.GetString2( 5370 );

    private CenterTransform Model { get; } = new CenterTransform();

    protected override LightModelBase PlacementSource => Model;

    /// <summary>
    /// Returns the same handle sequence as EnumerateChildren, since a point light adds no size or
    /// rotation tools.
    /// </summary>
    public override IEnumerable<InteractionTool> EnumerateLights()
    {
      return Model.Animate( _toolHost, _exportTarget );
    }

    public override IEnumerable<InteractionTool> EnumerateChildren()
    {
      return Model.Animate( _toolHost, _exportTarget );
    }

    /// <summary>
    /// Yields null until a center is placed; once it is, the generic light handle from the base
    /// class is used.
    /// </summary>
    public override BoundsBuilder CreateSnapshot()
    {
      return Model.Center.HasValue ? BuildLightHandle() : null;
    }

    /// <summary>
    /// Base drawing is skipped until a center exists.
    /// </summary>
    public override void Initialize( Canvas canvas )
    {
      if( !Model.Center.HasValue )
      {
        return;
      }

      base.Initialize( canvas );
    }
  }
}
