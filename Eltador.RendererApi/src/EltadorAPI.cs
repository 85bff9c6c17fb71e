using System;
using System.Runtime.InteropServices;

using GlmSharp;

namespace Eltador.RendererApi;

public static partial class EltadorAPI
{
    public const int NO_GROUP = -1;


    /// <summary>
    /// CANCELLED is treated as a normal outcome, so only results other than OK and CANCELLED count
    /// as errors.
    /// </summary>
    public static bool IsError(this EltadorResult result) =>
        result != EltadorResult.OK && result != EltadorResult.CANCELLED;

    /// <summary>
    /// Camera transition end reason
    /// </summary>
    public enum CameraTransitionEnded : byte
    {
        /// <summary>
        /// Camera transition ended as initially requested
        /// </summary>
        COMPLETED,

        /// <summary>
        /// Camera transition ended because it was superseded by another newer transition request
        /// </summary>
        INTERRUPTED
    }

    /// <summary>
    /// Parameters of a light source.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct LightParams
    {
        /// <summary>
        /// X component of the position in 3D coordinates.
        /// </summary>
        public float x;

        /// <summary>
        /// Y component of the position in 3D coordinates.
        /// </summary>
        public float y;

        /// <summary>
        /// Z component of the position in 3D coordinates.
        /// </summary>
        public float z;

        /// <summary>
        /// Red component of the color.
        /// </summary>
        public float red;

        /// <summary>
        /// Green component of the color.
        /// </summary>
        public float green;

        /// <summary>
        /// Blue component of the color.
        /// </summary>
        public float blue;

        /// <summary>
        /// Alpha component of the color. If an alpha falloff is given, a value of 1 will be applied at both borders
        /// and a value of 0 will be applied in the center, otherwise a value of 1 will be applied over the whole distance.
        /// </summary>
        public float alpha;

        /// <summary>
        /// Intensity of the light, 0.0 means energy, everything above 0.0 is the intensity in Candela per square meter.
        /// </summary>
        public float lightIntensity;

        /// <summary>
        /// Distribution of light.
        /// </summary>
        public LightDistribution lightDistribution;

        /// <summary>
        /// Shape of the light.
        /// </summary>
        public LightShape lightShape;

        /// <summary>
        /// The beam angle width of the cone in degrees. Applicable for spot lights and directional lights.
        /// </summary>
        public float beamAngle;

        /// <summary>
        /// Rotation of type shape
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] rotation;

        /// <summary>
        /// Type Shape parameter that stores the spot dimensions for a spot light (a).
        /// </summary>
        public float shapeParam1;


        /// <summary>
        /// Type Shape parameter that stores the spot dimensions for a spot light (h).
        /// </summary>
        public float shapeParam2;

        /// <summary>
        /// Path to Light Profile
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string lightProfilePath;

        /// <summary>
        /// Alpha, rotation and the profile path are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                $"Position: ({x}, {y}, {z}) - Color: ({red}, {green}, {blue}) - Intensity: {lightIntensity} - LightDistribution: {lightDistribution} - LightShape: {lightShape} - BeamAngle: {beamAngle} - ShapeParam1: {shapeParam1} - ShapeParam2: {shapeParam2}");
        }
    }

    /// <summary>
    /// Sun direction and brightness for the sky, plus the layout of the cubemap image.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct SkyboxParams
    {
        public float sunDirX;
        public float sunDirY;
        public float sunDirZ;
        public float averageBrightness;
        public CubemapType cubemapType;
    }
    
    public enum CubemapType : int
    {
        LONGLAT = 0,
        CROSS_VERTICAL = 1,
        CROSS_HORIZONTAL = 2,
        UNKNOWN = 3
    }

    /// <summary>
    /// Location and date data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct TimeData
    {
        /// <summary>
        /// DATE mode reads the date and location fields, VECTOR mode reads sunX, sunY and sunZ.
        /// </summary>
        public SunMode sunMode; //!< Depending on the enum value, got to use the date or the manual vector.

        //date parameters
        public int day; //!< Day of the month.
        public int month; //!< Month of the year.
        public int year; //!< Year.
        public float hour; //!< Hour of the day.
        public float diffHoursToGMT; //!< Hour difference to Greenwich Mean Time.
        public float longitude; //!< Longitude of the geo-position.
        public float latitude; //!< Latitude of the geo-position.

        //sun vector parameters
        public float sunX;
        public float sunY;
        public float sunZ;
    }

    /// <summary>
    /// The sun is either calculated from the data parameters or be set manually.
    /// </summary>
    public enum SunMode : int
    {
        UNDEFINED = -1,
        DATE = 0, //!< Calculated from data parameters: day of the month, month of the year, day of the year, hour of the day, latitude, longitude.
        VECTOR = 1, //!< Sun direction is directly set via sun vector.
        Undefined = UNDEFINED, LOCATION = DATE, PlaceAndTime = DATE, EXPLICIT = VECTOR, Explicit = VECTOR
    }
    
    /// <summary>
    /// Provides area information about the location of sound source in the scene.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct SoundSourceParams
    {
        public int id;
        [field: MarshalAs(UnmanagedType.LPWStr)]
        public string file;
        public float x;
        public float y;
        public float z;
        public uint maxVol;
        public float minDist;
        public float maxDist;
        
        /// <summary>
        /// Sets 90 for volume, 1 to 20 for the distance range, and an empty file name; id and
        /// position are left unchanged.
        /// </summary>
        public void SetToDefault()
        {
            maxVol = 90;
            minDist = 1.0f;
            maxDist = 20.0f;
            file = "";
    
        }
    }
    
    /// <summary>
    /// Each flag is one bit, so several can be combined; one camera field, or field group, maps to
    /// each bit.
    /// </summary>
    [Flags]
    public enum CameraFlags : ushort
    {
        POSITION = 1 << 0,
        ORIENTATION = 1 << 1,
        FOV = 1 << 2,
        RESOLUTION = 1 << 3,
        DOF_AUTOFOCUS = 1 << 4,
        DOF_AMOUNT = 1 << 5,
        DOF_DISTANCE = 1 << 6,
        AUTOEXPOSURE = 1 << 7,
        EXPOSURE = 1 << 8,
        TWO_POINT = 1 << 9,
        PROJECTION_TYPE = 1 << 10,
        ORTHO_WINDOW = 1 << 11,
        GLOBAL_BBOX_VIEW = 1 << 12,
    }
    /// <summary>
    /// Logical representation of the camera holding all parameters
    /// </summary>
    /// <remarks>
    /// By default <see cref="ActiveFields"/> = 0 (no field is set).
    /// The current state is reflected in <see cref="ActiveFields"/> for relevant for intializing, reading and writing camera parameters from and into the API
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable] 
    public struct CameraParams
    {
        /// <summary>
        /// Every setter ORs its bit in and every getter throws InvalidOperationException when the
        /// bit is clear, so only fields set here or filled by the engine can be read.
        /// </summary>
        public CameraFlags ActiveFields { readonly get; internal set; }

        /// <summary>
        /// A copy with the given fields cleared, so they are not sent and keep their renderer value.
        /// </summary>
        public readonly CameraParams WithoutFields(CameraFlags fields)
        {
            var copy = this;
            copy.ActiveFields &= ~fields;
            return copy;
        }
        
        
        /// <summary>
        /// Field order and types follow the native layout, since the struct is marshalled
        /// sequentially; reordering breaks the exchange.
        /// </summary>
        private vec3 position;
        public vec3 Position
        {
            get {
                return (ActiveFields & CameraFlags.POSITION) != 0 ? position : throw new InvalidOperationException();
            }
            set {
                position = value;
                ActiveFields |= CameraFlags.POSITION;
            }
        }

        private quat orientation;
        public quat Orientation
        {
            get { 
                return (ActiveFields & CameraFlags.ORIENTATION) != 0 ? orientation : throw new InvalidOperationException();
            }
            set {
                orientation = value;
                ActiveFields |= CameraFlags.ORIENTATION;
            }
        }
        
        private float fov;
        private FovType fovType;
        public float Fov
        {
            get { return (ActiveFields & CameraFlags.FOV) != 0 ? fov : throw new InvalidOperationException(); }
        }
        
        public FovType FovType
        {
            get { return (ActiveFields & CameraFlags.FOV) != 0 ? fovType : throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Field of view and its axis share the FOV bit, so both are set together by this one call.
        /// </summary>
        public void SetFov(float fov, FovType type)
        {
            this.fov = fov;
            this.fovType = type;
            this.ActiveFields |= CameraFlags.FOV;
        }

        private uvec2 resolution;
        public uvec2 Resolution
        {
            get { 
                return (ActiveFields & CameraFlags.RESOLUTION) != 0 ? resolution : throw new InvalidOperationException();
            }
            set {
                resolution = value;
                ActiveFields |= CameraFlags.RESOLUTION;
            }
        }
        private float dofAmount;
        public float DofAmount
        {
            get {
                return (ActiveFields & CameraFlags.DOF_AMOUNT) != 0 ? dofAmount : throw new InvalidOperationException();
            }
            set {
                dofAmount = value;
                ActiveFields |= CameraFlags.DOF_AMOUNT;
            }
        }
        
        private float dofDistance;
        public float DofDistance
        {
            get {
                return (ActiveFields & CameraFlags.DOF_DISTANCE) != 0 ? dofDistance : throw new InvalidOperationException();
            }
            set {
                dofDistance = value;
                ActiveFields |= CameraFlags.DOF_DISTANCE;
            }
        }
        
        /// <summary>
        /// Marshalled as one byte to match the native layout instead of the default four-byte
        /// boolean.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] private bool dofAutoFocus;
        public bool DofAutoFocus
        {
            get {
                return (ActiveFields & CameraFlags.DOF_AUTOFOCUS) != 0 ? dofAutoFocus : throw new InvalidOperationException(); 
            }
            set {
                dofAutoFocus = value;
                ActiveFields |= CameraFlags.DOF_AUTOFOCUS;
            }
        }

        private float exposure;
        public float Exposure
        {
            get { 
                return (ActiveFields & CameraFlags.EXPOSURE) != 0 ? exposure : throw new InvalidOperationException();
            }
            set {
                exposure = value;
                ActiveFields |= CameraFlags.EXPOSURE;
            }
        }
        
        [MarshalAs(UnmanagedType.I1)] private bool autoExposure;
        public bool AutoExposure
        {
            get { 
                return (ActiveFields & CameraFlags.AUTOEXPOSURE) != 0 ? autoExposure : throw new InvalidOperationException();
            }
            set {
                autoExposure = value;
                ActiveFields |= CameraFlags.AUTOEXPOSURE;
            }
        }
        [MarshalAs(UnmanagedType.I1)] private bool twoPoint;
        public bool TwoPoint
        {
            get { 
                return (ActiveFields & CameraFlags.TWO_POINT) != 0 ? twoPoint : throw new InvalidOperationException();
            }
            set {
                twoPoint = value;
                ActiveFields |= CameraFlags.TWO_POINT;
            }
        }
        private ProjectionType projectionType;
        public ProjectionType ProjectionType
        {
            get { 
                return (ActiveFields & CameraFlags.PROJECTION_TYPE) != 0 ? projectionType : throw new InvalidOperationException();
            }
            set {
                projectionType = value;
                ActiveFields |= CameraFlags.PROJECTION_TYPE;
            }
        }
        
        private vec4 orthoWindow;
        public vec4 OrthoWindow
        {
            get { 
                return (ActiveFields & CameraFlags.ORTHO_WINDOW) != 0 ? orthoWindow : throw new InvalidOperationException();
            }
            set {
                orthoWindow = value;
                ActiveFields |= CameraFlags.ORTHO_WINDOW;
            }
        }
        
        private GlobalBBoxView globalBBoxView;
        public GlobalBBoxView GlobalBBoxView
        {
            get { 
                return (ActiveFields & CameraFlags.GLOBAL_BBOX_VIEW) != 0 ? globalBBoxView : throw new InvalidOperationException();
            }
            set {
                globalBBoxView = value;
                ActiveFields |= CameraFlags.GLOBAL_BBOX_VIEW;
            }
        }

        /// <summary>
        /// Only clears bits; the stored values stay and become readable again once a setter sets
        /// the bit.
        /// </summary>
        public void ClearFields(CameraFlags flags)
        {
            ActiveFields &= ~flags;
        }

        /// <summary>
        /// Reads the backing fields directly, so it never throws even when position or orientation
        /// is unset.
        /// </summary>
        public override string ToString()
        {
            return string.Format("(position={0}, orientation={1})", position, orientation);
        }
    }
    public enum FovType : byte
    {
        HORIZONTAL,
        VERTICAL
    }
    
    public enum MovementMode : byte
    {
        FLY_MODE, // = 0, This is the inventor view
        WALK_MODE, // = 1, This is the first person walkthrough
    }
    
    public enum ProjectionType : byte
    {
        PERSPECTIVE,
        ORTHO,
        PANORAMA_ON_SPHERE
    }

    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct EntityMouseInteractionParams
    {
        public EntityMouseInteractionMouseButton ClickedMouseButtons;
    };
    
    public enum EntityMouseInteractionMouseButton : uint
    {
        LEFT = 1 << 0,
        MIDDLE = 1 << 1,
        RIGHT = 1 << 2
    };
    
    public enum GlobalBBoxView : byte
    {
        BACK,
        RIGHT,
        FRONT,
        LEFT,
        TOP
    }
    
    /// <summary>
    /// Brackets one drag: BEGIN once, then either END or CANCEL once.
    /// </summary>
    public enum PlaceholderTransformationOperationChange : int
    {
        BEGIN_TRANSFORMATION = 0, //!< Describes the (one-time) initiation of a user placeholder drag (e.g. right at a mouse button down event).
        END_TRANSFORMATION = 1, //!< Describes the (one-time) termination of a user placeholder drag (e.g. right at a mouse button up event).
        CANCEL_TRANSFORMATION = 2 //!< Describes the (one-time) termination of a user placeholder drag (e.g. because the defined drag plane changed and the view's no longer in concordance with the transformation).
    }
    
    /// <summary>
    /// Every callback uses StdCall to match the native function pointer convention; delegates
    /// handed to the engine must be kept alive while registered.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAnnotationSelectionStatusChanged(int annotationId, SelectionStatusChange statusChange);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAreaSelectionChanged();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAreaSelectionStateChanged(bool isActive);

    /// <summary>
    /// The pointers reference native arrays of numInstances elements and are only valid during the
    /// call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAssetDistributionGenerated(uint numInstances, IntPtr modelIds, IntPtr transformations);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackCameraParamsChanged(in CameraParams cameraParams);
    
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackCameraTransitionEnded(CameraTransitionEnded terminationCause);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackContextMenuOpen();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackDateParamsChange(TimeData date);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackEntityGroupBoundingBox(int groupId, BoundingBox boundingBox);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackEntitySelectionStatusChanged(int modelId, int instanceId, EntitySelectionTargetType selectionTargetType, SelectionStatusChange statusChange, vec3 worldspacePosition);
    
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackFootprintPaths(uint numPaths, IntPtr numVerticesPerPath, uint numTotalVertices, IntPtr vertices, IntPtr customData = default);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackGroupIntersectionsComputed(int queryHandle,
        uint numModelIntersections, IntPtr modelEntities,
        uint numPlaceholderIntersections, IntPtr placeholderEntities); //!< Eltador_IntersectionEntity[] (union of EntityInstance and placeholders)

    /// <param name="dragState">Current state of the group interactive drag operation.</param>
    /// <param name="translation">Current translation according to the user interactions with the isolated group treated transform.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackGroupTranslationUpdate(GroupDragState dragState, vec3 translation);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackInputDeviceChange(EltadorInputDevice mainInputDevice);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackKeyStateChange();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackKeyframeCreatedInteractively(uint createdKeyframeIndex);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackKeyframeEnteredInteractively(uint enteredKeyframeIndex);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackMouseEntityInteractionEvent(SceneEntityType entityType, uint modelId, uint instanceId, EntityInteractionEventKind change, ref EntityMouseInteractionParams interactionParams);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackMovementModeChanged(MovementMode movementMode);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackOnUpdateDragAreaSelection(ScreenAreaSelectionEvent selectionEvent, int numberOfSelectedEntities, IntPtr selectedEntityIds);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackPlaceholderPlaced(uint placeholderId, uint instanceCount, PlaceholderTransformation transformation);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackPlaceholderTransformationStatusChanged(uint placeholderId, uint instanceId, PlaceholderTransformationOperationChange newStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackPlaceholderTransformed(uint placeholderId, uint instanceId, mat4 transformation);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackProc(int returnCode);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackProcHmdUsage(HmdType hmdType, bool activationMode);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CallbackProcExt(int returnCode, string message);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackProcProgress(float progressPercentage);

    /// <summary>
    /// Unlike the others, this callback returns a bool to the engine.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool EltadorCallbackProcRendererError(EngineErrorState errorState);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackProcVideoPathStatus(int keyframeCount, bool isInEditMode, bool isPreviewing);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackRayTracedSunShadowsStatusChange(RayTracedSunShadowStatusChange statusChange);
    
    public enum LightDistribution : int
    {
        SPHERICAL = 1,
        HEMISPHERICAL = 2,
        SPOT = 3
    }

    public enum LightShape : int
    {
        POINT = 1,
        LINE = 2,
        RECT = 3,
        CIRCLE = 4
    }



}
