/*
 * Converts the enabled lights of a Rhino document into scene-graph instances. ExportLights walks
 * the document's light table, passes each live light to ExportLight and gathers the non-null
 * results under one container instance keyed by MaterialKey.SpecialLightsContainer. ExportLight
 * builds a definition and an instance for each light. It picks a content type by light kind and
 * sets the transformation's origin and axes from the light's location, direction and edge vectors.
 * Errors raised while reading a light go to the ExportLog given to the constructor.
 */
namespace ClippingPlanes
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using Math = System.Math;

  public class LightExporter
  {
    private readonly ExportLog log;

    public LightExporter(ExportLog log)
    {
      this.log = log;
    }

    public SceneInstance ExportLights(RhinoDoc doc)
    {
      List<SceneInstance> lightSubInstances = new List<SceneInstance>();
      int lightCount = doc.Lights.Count;
      // The count is read once. Deleted entries are skipped, and a DocumentCollectedException for
      // one light is logged so the remaining lights still export.
      for (int i = 0; i < lightCount; ++i)
      {
        try
        {
          var lightObject = doc.Lights[i];
          if (lightObject.IsDeleted)
          {
            continue;
          }

          var subInstance = ExportLight(lightObject);
          if (subInstance != null)
          {
            lightSubInstances.Add(subInstance);
          }
        }
        catch (Rhino.Runtime.DocumentCollectedException e)
        {
          ErrorReporter.Report(this.log, e, null, LogLevel.Error);
          continue;
        }
      }

      // The container is returned even when no light was exported, with an empty sub-instance
      // array, an identity transform and both visibility flags set.
      var specialLightsContainer = new SceneDefinition()
      {
        Id = MaterialKey.SpecialLightsContainer,
        SubInstances = lightSubInstances.ToArray()
      };

      var specialLightsSubInstance = new SceneInstance()
      {
        Id = MaterialKey.SpecialLightsContainer,
        Definition = specialLightsContainer,
        Transformation = GlmSharp.mat4.Identity,
        IsVisible = true,
        IsLayerVisible = true
      };

      return specialLightsSubInstance;
    }

    public SceneInstance ExportLight(LightObject lightObject)
    {
      var rhinoLight = lightObject.LightGeometry;
      // Disabled lights and lights with zero or negative intensity yield null, which ExportLights
      // drops.
      if (!rhinoLight.IsEnabled || rhinoLight.Intensity <= 0.0)
      {
        return null;
      }

      var id = new MaterialKey(lightObject.Id);

      // Factor from model units to meters; it scales only the linear and rectangular extents,
      // while positions stay in model units.
      var lengthUnitToMeter = RhinoMath.UnitScale(lightObject.Document.ModelUnitSystem, UnitSystem.Meters);
      var position = rhinoLight.Location.ToSceneGraph();
      var layer = lightObject.Document.Layers[lightObject.Attributes.LayerIndex];

      var definition = new SceneDefinition()
      {
        Id = id,
      };

      var model = new SceneInstance()
      {
        Id = id,
        Definition = definition,
        IsVisible = !lightObject.IsHidden,
        IsLayerVisible = layer.IsVisible,
        Layer = new MaterialKey(layer.Id),
        Transformation = GlmSharp.mat4.Translate(position)
      };

      double[] color = { rhinoLight.Diffuse.R / 255.0, rhinoLight.Diffuse.G / 255.0, rhinoLight.Diffuse.B / 255.0 };

      // Maps intensity exponentially: 0.5 gives 10^3 - 1 = 999, 1.0 gives 999999, and 0 would give
      // 0.
      var radiantPower = Math.Pow(10.0, rhinoLight.Intensity * 6.0) - 1;

      if (rhinoLight.IsPointLight)
      {
        definition.Content = new PointLightContent()
        {
          Intensity = radiantPower,
          Color = color,
        };
      }
      else if (rhinoLight.IsSpotLight)
      {
        definition.Content = new SpotLightContent()
        {
          Intensity = radiantPower,
          Color = color,
          BeamAngle = rhinoLight.SpotAngleRadians * 2f,
        };

        // The third column follows the spot direction; the other two come from cross products with
        // VectorMath.YUp(direction), and each axis is normalized before the matrix is built.
        var direction = rhinoLight.Direction.ToSceneGraph();
        var up = GlmSharp.vec3.Cross(VectorMath.YUp(direction), direction);
        var left = GlmSharp.vec3.Cross(direction, up);
        model.Transformation = new GlmSharp.mat4(up.Normalized, left.Normalized, direction.Normalized, position);
      }
      else if (rhinoLight.IsLinearLight)
      {
        definition.Content = new LinearLightContent()
        {
          Intensity = radiantPower,
          Color = color,
          Length = rhinoLight.Length.ToSceneGraph().Length * lengthUnitToMeter,
        };

        // Moves the origin from the segment's start to its midpoint; the length vector becomes the
        // local second axis.
        position += rhinoLight.Length.ToSceneGraph() / 2f;

        var direction = rhinoLight.Length.ToSceneGraph();
        var up = GlmSharp.vec3.Cross(VectorMath.YUp(direction), direction);
        var left = GlmSharp.vec3.Cross(direction, up);
        model.Transformation = new GlmSharp.mat4(left.Normalized, direction.Normalized, up.Normalized, position);
      }
      else if (rhinoLight.IsRectangularLight)
      {
        definition.Content = new RectangularLightContent()
        {
          Intensity = radiantPower,
          Color = color,
          Length = rhinoLight.Length.ToSceneGraph().Length * lengthUnitToMeter,
          Width = rhinoLight.Width.ToSceneGraph().Length * lengthUnitToMeter,
        };

        // Half of each edge shifts the origin to the rectangle's centre; local axes follow length,
        // width and the light direction.
        position += rhinoLight.Length.ToSceneGraph() / 2f;
        position += rhinoLight.Width.ToSceneGraph() / 2f;

        var side = rhinoLight.Length.ToSceneGraph();
        var direction = rhinoLight.Width.ToSceneGraph();
        var normal = rhinoLight.Direction.ToSceneGraph();
        model.Transformation = new GlmSharp.mat4(side.Normalized, direction.Normalized, normal.Normalized, position);
      }
      else
      {
        // Any other light kind produces no instance.
        return null;
      }

      return model;
    }
  }
}
