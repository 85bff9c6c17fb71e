using System.Linq;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Cad.Views;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Views;

public class ArchicadCameraParser
{
  private static readonly dvec3 EltadorLookAt = new dvec3(0, 0, -1);
  private static readonly dvec3 EltadorRightDir = new dvec3(1, 0, 0);

  private readonly IHostApi _hostApi;

  public ArchicadCameraParser(IHostApi hostApi)
  {
    _hostApi = hostApi;
  }

  /// <summary>
  /// Maps an orthogonal camera to the host's zoom box; xMin and yMin both carry the zoom factor,
  /// not coordinates.
  /// </summary>
  public API_Box ParseZoomWindow(OrthogonalCamera camera, API_3DWindowInfo windowInfo)
  {
    dmat3 rotation = ArchicadCoordinateSystem.WorldRotation;
    dmat3 inverseRotation = rotation.Inverse;
    dvec3 cameraPosition = inverseRotation * (camera.Orientation.Inverse * camera.Position);

    var sizeX = windowInfo.HorizontalSize / 2; 
    var sizeY = windowInfo.VerticalSize / 2;

    var orthoX = cameraPosition.x;
    var orthoY = cameraPosition.z;
    // Pixels per world unit: window width divided by the ortho window width (OrthoWindow y minus
    // x); an ortho width of zero gives infinity.
    var zoomFactor = windowInfo.HorizontalSize / (camera.OrthoWindow.y - camera.OrthoWindow.x);

    var max_x = sizeX - orthoX * zoomFactor;
    var max_y = -sizeY - orthoY * zoomFactor;
            
    return new API_Box()
    {
      xMax = max_x,
      yMax = max_y,
      xMin = zoomFactor,
      yMin = zoomFactor,
    };
  }

  private static PerspectiveCamera ConvertToPerspectiveCamera(PerspectiveCameraInfo camera)
  {
    dvec3 position = (ArchicadCoordinateSystem.WorldTransformation * camera.Position.ToDVec4()).xyz;
    dvec3 viewDir = camera.ViewDirection.ToDVec3().Normalized;
    dvec3 upDir = camera.UpDirection.ToDVec3().Normalized;
    // Cross of view and up gives right, so the basis is (right, view, up) before rotating into the
    // renderer's frame.
    dvec3 rightDir = dvec3.Cross(viewDir, upDir);

    dquat orientation = Calculator.RotateQuat(dquat.FromMat3(new dmat3(rightDir, viewDir, upDir)),
      ArchicadCoordinateSystem.WorldRotation);
    FieldOfView fov = new FieldOfView()
    {
      Orientation = FieldOfViewOrientation.Horizontal,
      Angle = Calculator.DegreeToRadian(camera.HorizontalFieldOfView)
    };

    return new PerspectiveCamera()
    {
      Position = position,
      Orientation = orientation,
      FieldOfView = fov
    };
  }
  
  private OrthogonalCamera ConvertToOrthogonalCamera(OrthoCameraInfo camera)
  {
    dmat3 inverseProjection = camera.OrthoInverseProjection.ToDMat3();
    dmat3 worldOrientation = ArchicadCoordinateSystem.WorldRotation * inverseProjection; 
    dquat orientation = new dmat3(worldOrientation.Column0.Normalized,
      worldOrientation.Column1.Normalized,
      worldOrientation.Column2.Normalized).ToQuaternion;
    
    ZoomData zoomData = camera.ZoomData;
    ShortRect drawRect = camera.DrawRect;
    
    // Each edge is divided by the scale before subtracting; with Left 0, Right 800 and ScaleX 4
    // the width is 200.
    var sizeX = drawRect.Right/zoomData.ScaleX - drawRect.Left/zoomData.ScaleX;
    var sizeY = drawRect.Bottom/zoomData.ScaleY - drawRect.Top/zoomData.ScaleY;
    // As Archicad doesn't return the orthoWindow in its projection, we calculate it from related values. 
    var orthoWindowX = sizeX / 2;
    var orthoWindowY = sizeY / 2;
    dvec4 orthoWindow = new dvec4(-orthoWindowX, orthoWindowX, -orthoWindowY, orthoWindowY);

    // We also don't have a good way of getting the position from camera info values, but the global center handle 
    // That we pin is always at edge of the orthoWindow, so we can calculate the world position by checking
    // that distance from screen center in Archicad and convert it into world space in Eltador
    var offsetX = zoomData.OffsetX / zoomData.ScaleX - orthoWindowX;
    var offsetY = zoomData.OffsetY / zoomData.ScaleY + orthoWindowY;
    // The position is placed 100 units back along the view axis, in front of the visible scene.
    const int panBoundsLength = 100;
    var relativePosition = ArchicadCoordinateSystem.WorldTransformation * new dvec4(-offsetX, -panBoundsLength, -offsetY, 1);
    var worldPosition = orientation * relativePosition;
    
    return new OrthogonalCamera()
    {
      OrthoWindow = orthoWindow,
      Position = worldPosition.xyz,
      Orientation = orientation
    };
  }

  public Camera GetCurrentCamera()
  {
    HostApiErrCode error;
    CameraInfo cameraInfo = new CameraInfo();
    unsafe
    {
      error = _hostApi.ACWAPI_GetCurrentSight(out cameraInfo);
    }

    if (error != HostApiErrCode.NONE)
    {
      throw new System.InvalidOperationException($"Failed to query the camera from Archicad: {error}");
    }

    return ParseCamera(cameraInfo);
  }
  
  public Camera ParseCamera(CameraInfo camera)
  {
    return camera.IsPerspective ? ConvertToPerspectiveCamera(camera.PerspectiveCameraInfo) : 
      ConvertToOrthogonalCamera(camera.OrthoCameraInfo);
  }

  /// <summary>
  /// Only the branch for the camera's kind is written; for any other camera type the projection is
  /// left unchanged.
  /// </summary>
  public static void UpdateProjectionInfoFromCameraParams(ref ProjectionInfoParams projection3DInfo, Camera camera)
  {
    if (camera is OrthogonalCamera orthogonal)
    {
      projection3DInfo.isPersp = false;
      projection3DInfo.axono = GetAxonometricParameters(orthogonal);
    }
    else if (camera is PerspectiveCamera perspective)
    {
      projection3DInfo.isPersp = true;
      projection3DInfo.persp = GetPerspectiveParameters(perspective);
    }
  }

  private static AxonometricParams GetAxonometricParameters(OrthogonalCamera camera)
  {
    dvec3 cameraLookAt = camera.Orientation * EltadorLookAt;
    // 3π/4 offset added to the angle so that the renderer's facing maps onto the host's azimuth.
    double currentProjectionASwitch = System.Math.PI * (3.0 / 4.0);
    // Work with 2D vector and ignore Z component for angle calculations - we want to get the angle from
    // which we are seeing if we only consider ground projection
    // We also have to use orientation since LookAt direction does not account for rotation around camera's look axis
    dvec2 horizontalViewDirection = cameraLookAt.xz;
    // Normalize just to make the code more readable
    // Math tricks - normalization is allowing us to directly use the vector for angle calculations
    horizontalViewDirection = horizontalViewDirection.Normalized;

    // Now we can get the angle in radians:
    // Vector2d.Angle() always returns value between -π/2 and π/2 - we need to scale it and readjust it to
    // the π value at the end - it's easier to understand then bounds [-π, π], also it aligns with units system we use
    // and how we think of such things
    // there may be some small disturbance in description now: for Archicad when camera is facing north up, then
    // the view angle is 0, for Eltador when camera is facing north up, the view angle is π, so we add bias at the end
    // Eltador uses left hand coordinate system, therefore Archicad is rotation around positive Z axis (in it's
    // right-hand coordinate system, but the Z axis in world space in Eltador is pointing down)
    // we want it giving az direction as in positive direction when Z is pointing up (for "natural" trigonometrical
    // function directions)
    // Flip the sign and you get the Archicad AZ in (-π,π)
    double azimuth = Calculator.RadianToDegree(-horizontalViewDirection.Angle + currentProjectionASwitch);

    dquat orientation = ArchicadCoordinateSystem.WorldRotation.Transposed.ToQuaternion * camera.Orientation;
    dmat4 transform = orientation.ToMat4;
    dmat4 invTransform = transform.Inverse;
    return new AxonometricParams
    {
      azimuth = azimuth,
      projMod = 15,
      tranmat = new API_Tranmat() { tmx = transform.Take(12).ToArray() }, 
      invtranmat = new API_Tranmat() { tmx = invTransform.Take(12).ToArray() }
    };
  }


  private static PerspectiveParams GetPerspectiveParameters(PerspectiveCamera camera)
  {
    // The target is placed 20 units along the view direction; the same value is sent as distance
    // so the two stay consistent.
    float lookAtDistance = 20;
    // azimuth thing starts here - change angle of Z axis rotation but have some artificial pitch
    dvec3 cameraLookAt = PreventArchicadGimbalLock(camera.Orientation) * EltadorLookAt;
    dvec3 projectedCameraPosition = camera.Position + (cameraLookAt * lookAtDistance);
    dvec3 position = ArchicadCoordinateSystem.WorldRotation.Transposed * camera.Position;
    dvec3 target = ArchicadCoordinateSystem.WorldRotation.Transposed * projectedCameraPosition;
    
    return new PerspectiveParams
    {
      azimuth = 0,
      viewCone = Calculator.RadianToDegree(camera.FieldOfView.Angle),
      rollAngle = 0,
      isTwoPointPersp = false,
      distance = lookAtDistance,
      pos = new API_Coord()
      {
        x = position.x,
        y = position.y,
      },
      cameraZ = position.z,
      target = new API_Coord()
      {
        x = target.x,
        y = target.y,
      },
      targetZ = target.z,
    };
  }

  // This is mostly temp hack, but it also serves as way to hide weird computation stuff from used parts of the code
  private static dquat PreventArchicadGimbalLock(dquat cameraRotation)
  {
    // The correction applies when the pitch is within 0.01 rad of ±π/2, the straight-up or
    // straight-down view.
    double deltaFromFullPitch = System.Math.Abs(System.Math.PI / 2 - System.Math.Abs(cameraRotation.Pitch));
    const float deltaLimit = 0.01f;
    if (deltaFromFullPitch < deltaLimit)
    {
      dvec3 axis = cameraRotation * EltadorRightDir;
      // korekcja musi zachowac znak rotacji, wiec korzystamy ze znaku Pitcha, po znaku rotacji na osi
      // rozpoznajemy czy kamera patrzy w dol, czy w gore
      double correction = - System.Math.Sign(cameraRotation.Pitch) * (deltaLimit - deltaFromFullPitch);
      return cameraRotation.Rotated(correction, axis);
    }
    return cameraRotation;
  }
}
