/*
 * Declares the value types and enums that mirror the host API's native structures and constants
 * used when data crosses into or out of native calls. The structs take one of two routes. Some
 * carry MarshalAs attributes on fixed-size buffers and string pointers. Others name a
 * LayoutMarshaller through NativeMarshalling, so source-generated interop converts them to a
 * separate NativeLayout type. API_Base supplies the buffer lengths that the SizeConst values refer
 * to. Several enums take their numbers from member order, and several add alias names that share a
 * value with an earlier member.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi
{
    public static class ACWAPI_MessageBox
    {
        /// <summary>
        /// Message box kinds use negative numbers, from -1 for errors down to -3 for information,
        /// stored as a 16-bit short.
        /// </summary>
        public enum Type : short
        {
            MESSAGE_BOX_TYPE_ERROR = -1,
            MESSAGE_BOX_TYPE_WARNING = -2,
            MESSAGE_BOX_TYPE_INFORMATION = -3
        }

        /// <summary>
        /// Button indexes are one-based: each member is written as a zero-based position plus one,
        /// so MESSAGE_BOX_BUTTON_1 is 1 and MESSAGE_BOX_BUTTON_3 is 3, and no member has the value
        /// 0.
        /// </summary>
        public enum ButtonIndex : short
        {
            MESSAGE_BOX_BUTTON_1 = 0 + 1,
            MESSAGE_BOX_BUTTON_2 = 1 + 1,
            MESSAGE_BOX_BUTTON_3 = 2 + 1
        }
    }
    /// <summary>
    /// The NativeMarshalling attribute makes source-generated interop use LayoutMarshaller, with
    /// NativeLayout.API_3DWindowInfo as the native form, wherever this struct appears in a
    /// signature.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<API_3DWindowInfo, Marshaling.NativeLayout.API_3DWindowInfo>))]
    public struct API_3DWindowInfo
    {
        public Eltador.Marshaling.Bool SetWindowSize;
        public short HorizontalSize;
        public short VerticalSize;
        public Eltador.Marshaling.Bool SetZoom;
        public double ZoomScaleX;
        public double ZoomScaleY;
        public double ZoomDispX;
        public double ZoomDispY;
    }

    /// <summary>
    /// Buffer lengths counted in elements, not bytes, used as SizeConst for the inline arrays
    /// below. A char array of 256 under CharSet.Unicode takes 512 bytes, while a byte array of 128
    /// takes 128 bytes.
    /// </summary>
    public static class API_Base
    {
        public const int API_LongNameLen = 128;
        public const int API_AttrNameLen = 256;
        public const int API_UniLongNameLen = 256;
    }

    /// <summary>
    /// Four doubles in xMin, yMin, xMax, yMax order; nothing here checks that each minimum is below
    /// its maximum.
    /// </summary>
    [Serializable]
    public struct API_Box
    {
        public double xMin;
        public double yMin;
        public double xMax;
        public double yMax;
    }

    [Serializable]
    public struct API_Coord
    {
        public double x;
        public double y;
    }

    /// <summary>
    /// Positional: APICutPl_Online is 0, APICutPl_Offline 1 and APICutPl_Drawing 2, so inserting or
    /// reordering members changes every later value.
    /// </summary>
    public enum API_CutPlanePlanConn
    {
        APICutPl_Online,
        APICutPl_Offline,
        APICutPl_Drawing
    }

    /// <summary>
    /// Uses classic sequential layout with Unicode chars, so each of the three char buffers is
    /// inlined as 256 UTF-16 units. The fields have no access modifier and are therefore private to
    /// the struct.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct API_DatabaseInfo
    {
        API_WindowTypeID typeID;
        Int32 index;
        Guid databaseUnId;
        Guid masterLayoutUnId;
        /*! Must be constructed with 256 elements size */
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        char[] title;
        /*! Must be constructed with 256 elements size */
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        char[] name;
        /*! Must be constructed with 256 elements size */
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        char[] @ref;
        Guid linkedElement;
        Guid linkedDatabaseUnId;
        Int32 linkedSegmentMemoIndex;
        /// <summary>
        /// The three Int32 fillers occupy 12 trailing bytes of the declared layout.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 3)]
        Int32[] filler_1; /*!< Must be constructed with 3 elements size */
    }

    /// <summary>
    /// Positional from API_ZombieElemID = 0, so API_WallID is 1, API_ColumnID is 2 and
    /// API_RailingEndFinishID is 69. Any insertion shifts every value after it.
    /// </summary>
    public enum API_ElemTypeID
    {
        API_ZombieElemID,
        API_WallID,
        API_ColumnID,
        API_BeamID,
        API_WindowID,
        API_DoorID,
        API_ObjectID,
        API_LampID,
        API_SlabID,
        API_RoofID,
        API_MeshID,
        API_DimensionID,
        API_RadialDimensionID,
        API_LevelDimensionID,
        API_AngleDimensionID,
        API_TextID,
        API_LabelID,
        API_ZoneID,
        API_HatchID,
        API_LineID,
        API_PolyLineID,
        API_ArcID,
        API_CircleID,
        API_SplineID,
        API_HotspotID,
        API_CutPlaneID,
        API_CameraID,
        API_CamSetID,
        API_GroupID,
        API_SectElemID,
        API_DrawingID,
        API_PictureID,
        API_DetailID,
        API_ElevationID,
        API_InteriorElevationID,
        API_WorksheetID,
        API_HotlinkID,
        API_CurtainWallID,
        API_CurtainWallSegmentID,
        API_CurtainWallFrameID,
        API_CurtainWallPanelID,
        API_CurtainWallJunctionID,
        API_CurtainWallAccessoryID,
        API_ShellID,
        API_SkylightID,
        API_MorphID,
        API_ChangeMarkerID,
        API_StairID,
        API_RiserID,
        API_TreadID,
        API_StairStructureID,
        API_RailingID,
        API_RailingToprailID,
        API_RailingHandrailID,
        API_RailingRailID,
        API_RailingPostID,
        API_RailingInnerPostID,
        API_RailingBalusterID,
        API_RailingPanelID,
        API_RailingSegmentID,
        API_RailingNodeID,
        API_RailingBalusterSetID,
        API_RailingPatternID,
        API_RailingToprailEndID,
        API_RailingHandrailEndID,
        API_RailingRailEndID,
        API_RailingToprailConnectionID,
        API_RailingHandrailConnectionID,
        API_RailingRailConnectionID,
        API_RailingEndFinishID
    }

    /// <summary>
    /// Sequential layout: a 16-bit flags field followed by a Guid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct API_LayerAttribute
    {
        Int16 flags;
        Guid guid;
    }

    /// <summary>
    /// Bit flags: Disabled is 1 and Checked is 2, so an item that is both disabled and checked is
    /// 3, and Normal is 0, with neither bit set. The short names are aliases with the same values
    /// as the API_ names.
    /// </summary>
    [Flags]
    public enum API_MenuItemFlags
    {
        API_MenuItemDisabled = 0x1,
        API_MenuItemChecked = 0x2,
        Normal = 0,
        Disabled = API_MenuItemDisabled,
        Checked = API_MenuItemChecked
    }

    /// <summary>
    /// Positional values run from API_UndefinedNavItem = 0 to API_FolderNavItem = 24. The three
    /// APINavigate_ names are aliases, so APINavigate_Perspective is 5 and APINavigate_DummyFolder
    /// is 24, and Enum.ToString may return either name for a shared value.
    /// </summary>
    public enum API_NavigatorItemTypeID
    {
        API_UndefinedNavItem,
        API_ProjectNavItem,
        API_StoryNavItem,
        API_SectionNavItem,
        API_DetailDrawingNavItem,
        API_PerspectiveNavItem,
        API_AxonometryNavItem,
        API_ListNavItem,
        API_ScheduleNavItem,
        API_TocNavItem,
        API_CameraNavItem,
        API_CameraSetNavItem,
        API_InfoNavItem,
        API_HelpNavItem,
        API_LayoutNavItem,
        API_MasterLayoutNavItem,
        API_BookNavItem,
        API_MasterFolderNavItem,
        API_SubSetNavItem,
        API_TextListNavItem,
        API_ElevationNavItem,
        API_InteriorElevationNavItem,
        API_WorksheetDrawingNavItem,
        API_DocumentFrom3DNavItem,
        API_FolderNavItem,
        APINavigate_Perspective = API_PerspectiveNavItem,
        APINavigate_Axonometry = API_AxonometryNavItem,
        APINavigate_DummyFolder = API_FolderNavItem
    }

    /// <summary>
    /// API_UndefinedMap through API_PublisherSets are 0 to 5; NONE and APINavimap_3DModelViewID
    /// reuse 0 and 2.
    /// </summary>
    public enum API_NavigatorMapID
    {
        API_UndefinedMap,
        API_ProjectMap,
        API_PublicViewMap,
        API_MyViewMap,
        API_LayoutMap,
        API_PublisherSets,
        NONE = API_UndefinedMap,
        /// <summary>
        /// An implicit member added after this alias would take the value 3, the same as
        /// API_MyViewMap, because C# numbers an implicit member one past the member before it.
        /// </summary>
        APINavimap_3DModelViewID = API_PublicViewMap
    }

    /// <summary>
    /// Converted through LayoutMarshaller to NativeLayout.API_NavigatorSet. Here name is a 128-byte
    /// inline buffer, while host, dirName and path are declared as pointers to null-terminated
    /// UTF-16 strings.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<API_NavigatorSet, Marshaling.NativeLayout.API_NavigatorSet>))]
    public struct API_NavigatorSet
    {
        /*! Must be constructed with 128 elements size */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_LongNameLen)]
        public byte[] name;
        public Guid guid;
        public Guid rootGuid;
        public API_NavigatorMapID mapId;
        public Eltador.Marshaling.Bool wantsExtraInfo;
        /*! Must be constructed with 3 elements size */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] filler_0;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String host;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String dirName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String path;
        /*! Must be constructed with 3 elements size */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Int32[] filler;
    }

    /// <summary>
    /// Carries both StructLayout/MarshalAs information and a NativeMarshalling attribute naming
    /// NativeLayout.API_NavigatorView. Its name buffers come in two widths: the byte arrays hold
    /// 128 or 256 single bytes, whereas overrideCombination, d3styleName and renderingSceneName are
    /// char arrays of 256 UTF-16 units under CharSet.Unicode.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<API_NavigatorView, Marshaling.NativeLayout.API_NavigatorView>))]
    public struct API_NavigatorView
    {
        public API_Box zoom;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_LongNameLen)]
        public byte[] modelViewOptName;
        /// <summary>
        /// modelViewOpt, layerStats, dimPrefs and pens are raw pointers; nothing in this struct
        /// allocates or frees what they point to.
        /// </summary>
        public IntPtr modelViewOpt;
        public API_StructureDisplay structureDisplay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        public byte[] layerCombination;
        public IntPtr layerStats;
        public Int32 drawingScale;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_LongNameLen)]
        public byte[] dimName;
        public IntPtr dimPrefs;
        public Eltador.Marshaling.Bool saveZoom;
        public Eltador.Marshaling.Bool saveDispOpt;
        public Eltador.Marshaling.Bool saveLaySet;
        public Eltador.Marshaling.Bool saveDScale;
        public Eltador.Marshaling.Bool saveDim;
        public Eltador.Marshaling.Bool savePenSet;
        public Eltador.Marshaling.Bool saveStructureDisplay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] filler_2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        public byte[] penSetName;
        public IntPtr pens;
        public Eltador.Marshaling.Bool ignoreSavedZoom;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] filler_3;
        public API_Tranmat tr;
        public Guid renovationFilterGuid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        public char[] overrideCombination;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        public char[] d3styleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = API_Base.API_AttrNameLen)]
        public char[] renderingSceneName;
        public Eltador.Marshaling.Bool usePhotoRendering;
    }

    /// <summary>
    /// Bit values with uint as the underlying type, which lets API_AllNotificationMask hold
    /// 0xFFFFFFFF (4294967295), a value outside the int range. The APINotifyEvent_ names and
    /// ChangeWindow are aliases of existing bits. The values 4096, 8192, 16384 and 131072 have no
    /// member.
    /// </summary>
    public enum API_NotifyEventID : uint
    {
        APINotify_New = 1,
        APINotify_NewAndReset = 2,
        APINotify_Open = 4,
        APINotifyEvent_Open = APINotify_Open,
        APINotify_PreSave = 8,
        APINotify_Save = 16,
        APINotifyEvent_Save = APINotify_Save,
        APINotify_Close = 32,
        APINotifyEvent_Close = APINotify_Close,
        APINotify_Quit = 64,
        APINotify_TempSave = 128,

        APINotify_ConvertUnId = 256,
        APINotify_ConvertGuid = 512,
        APINotify_ConvertLinkId = 1024,
        APINotify_ConvertDrwGuid = 2048,

        APINotify_SendChanges = 32768,
        APINotify_ReceiveChanges = 65536,

        APINotify_ChangeProjectDB = 262144,
        APINotify_ChangeWindow = 524288,
        ChangeWindow = APINotify_ChangeWindow,
        APINotify_ChangeFloor = 1048576,
        APINotify_ChangeLibrary = 2097152,
		APINotify_AllInputFinished = 4194304,
		APINotify_UnitChanged = 8388608,
		APINotify_SideviewCreated = 16777216,
		APINotify_SideviewRebuilt = 33554432,
        APINotify_PropertyDefinitionChanged = 67108864,
        APINotify_ClassificationItemChanged = 134217728,
        APINotify_PropertyVisibilityChanged = 268435456,
        APINotify_ClassificationVisibilityChanged = 536870912,
        APINotify_ShowIn3DChanged = 1073741824,

        /// <summary>
        /// 0xFFF covers the twelve bits from APINotify_New (1) to APINotify_ConvertDrwGuid (2048).
        /// </summary>
        API_AllProjectNotificationMask = 0xFFF,
        /// <summary>
        /// 98304 is 32768 + 65536, that is, APINotify_SendChanges | APINotify_ReceiveChanges.
        /// </summary>
        API_AllTeamWorkNotificationMask = 98304,
        /// <summary>
        /// 0x033C0000 sets the bits for ChangeProjectDB, ChangeWindow, ChangeFloor and
        /// ChangeLibrary (0x003C0000) plus SideviewCreated and SideviewRebuilt (0x03000000).
        /// AllInputFinished (0x00400000), UnitChanged (0x00800000) and the bits from
        /// PropertyDefinitionChanged (0x04000000) upward lie outside it.
        /// </summary>
        API_AllChangeNotificationMask = 0x033C0000,
        API_AllNotificationMask = 0xFFFFFFFF,
    }

    /// <summary>
    /// The values are distinct powers of two from 1 to 0x100 and can be combined with OR. The enum
    /// has no [Flags] attribute, so ToString on a combination such as 3 prints the number rather
    /// than member names.
    /// </summary>
    public enum API_NotifyViewEventID
    {
        APINotifyView_Inserted = 1,
        APINotifyView_Modified = 2,
        APINotifyView_Deleted = 4,
        APINotifyView_Opened = 8,
        APINotifyView_Begin = 0x10,
        APINotifyView_End = 0x20,
        API_ProjectionModifiedID = 0x40,
        NewWindow = 0x80,
        WindowChanged = 0x100
    }

    /// <summary>
    /// No layout attributes, so C#'s default sequential struct layout applies: an int-sized
    /// NotifId, an int-sized MapId, then ItemGuid.
    /// </summary>
    public struct API_NotifyViewEventType
    {
        public API_NotifyViewEventID NotifId;
        public API_NavigatorMapID MapId;
        public Guid ItemGuid;
    }

    [Serializable]
    public struct API_PlaceInfo
    {
        public double longitude;
        public double latitude;
        public double north;
        public short timeZone;
        public double elevation;
    }

    /// <summary>
    /// Both naming sets share values. None maps to API_PropertyDefaultMeasureType, which is 1, not
    /// 0, so default(API_PropertyMeasureType) is UndefinedMeasure.
    /// </summary>
    public enum API_PropertyMeasureType
    {
        API_PropertyUndefinedMeasureType = 0,
        API_PropertyDefaultMeasureType = 1,
        API_PropertyLengthMeasureType = 2,
        API_PropertyAreaMeasureType = 3,
        API_PropertyVolumeMeasureType = 4,
        API_PropertyAngleMeasureType = 5,
        UndefinedMeasure = API_PropertyUndefinedMeasureType,
        None = API_PropertyDefaultMeasureType,
        Length = API_PropertyLengthMeasureType,
        Area = API_PropertyAreaMeasureType,
        Volume = API_PropertyVolumeMeasureType,
        Angle = API_PropertyAngleMeasureType,
    };

    public enum API_RangeType
    {
        SingleValue = 0,
        OneDimensional = 1,
        MultiDimensional = 2
    };

    /// <summary>
    /// Positional values 0 to 3, stored in API_NavigatorView.structureDisplay, so reordering the
    /// members changes what that field carries.
    /// </summary>
    public enum API_StructureDisplay
    {
        API_EntireStructure,
        API_CoreOnly,
        API_WithoutFinishes,
        API_StructureOnly
    }

    /// <summary>
    /// GIVEN_BY_ANGLES and API_SunExplicitPositionOption are both 0; GIVEN_BY_DATE and
    /// API_SunTimeAndPlacePositionOption are both 1.
    /// </summary>
    public enum API_SunAngleSettings_SunPositionOption
    {
        GIVEN_BY_ANGLES = 0,
        GIVEN_BY_DATE = 1,
        API_SunExplicitPositionOption = GIVEN_BY_ANGLES,
        API_SunTimeAndPlacePositionOption = GIVEN_BY_DATE,
    };


    /// <summary>
    /// Wraps a 12-element double array inlined by ByValArray, 96 bytes in total. It is embedded in
    /// API_NavigatorView.tr and in both matrices of AxonometricParams.
    /// </summary>
    [Serializable]
    public struct API_Tranmat
    {
        /*! Must be constructed with 12 elements size */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] tmx;
    }

    /// <summary>
    /// Positional from API_ZombieWindowID = 0 to APIWind_AllID = 24; API_DatabaseInfo stores one of
    /// these values in typeID.
    /// </summary>
    public enum API_WindowTypeID
    {
        API_ZombieWindowID,
        APIWind_FloorPlanID,
        APIWind_SectionID,
        APIWind_DetailID,
        APIWind_3DModelID,
        APIWind_LayoutID,
        APIWind_DrawingID,
        APIWind_MyTextID,
        APIWind_MyDrawID,
        APIWind_MasterLayoutID,
        APIWind_ElevationID,
        APIWind_InteriorElevationID,
        APIWind_WorksheetID,
        APIWind_ReportID,
        APIWind_DocumentFrom3DID,
        APIWind_External3DID,
        APIWind_Movie3DID,
        APIWind_MovieRenderingID,
        APIWind_RenderingID,
        APIWind_IESCommonDrawingID,
        APIWind_AllModel2DID,
        APIWind_AllModelID,
        APIWind_AllIFCID,
        APIWind_AllWithoutMovieRenderingID,
        APIWind_AllID
    }

    /// <summary>
    /// Holds two API_Tranmat values by value, tranmat and invtranmat, so each carries its own
    /// 12-double array.
    /// </summary>
    [Serializable]
    public struct AxonometricParams
    {
        public double azimuth;
        public SunAngleSettings sunAngSets;
        public short projMod;
        public API_Tranmat tranmat;
        public API_Tranmat invtranmat;
    }

    /// <summary>
    /// The counts are Int32. Transformation is a plain inline array of 12 doubles, the same size as
    /// API_Tranmat but not wrapped in it.
    /// </summary>
    [Serializable]
    public struct BodyParams
    {
        public Int32 ElementIndex;
        public Int32 BodyIndex;
        public Int32 NumPolygons;
        public Int32 NumPolygonEdges;
        public Int32 NumEdges;
        public Int32 NumVertices;
        public Int32 NumVectors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] Transformation;
    }

    /// <summary>
    /// Holds a PerspectiveCameraInfo and an OrthoCameraInfo side by side next to the IsPerspective
    /// flag, and is converted through LayoutMarshaller to NativeLayout.CameraInfo.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Marshalling.NativeMarshalling(typeof(Marshaling.LayoutMarshaller<CameraInfo, Marshaling.NativeLayout.CameraInfo>))]
    public struct CameraInfo
    {
        public Eltador.Marshaling.Bool IsPerspective;
        public PerspectiveCameraInfo PerspectiveCameraInfo;
        public OrthoCameraInfo OrthoCameraInfo;
    }

    [Serializable]
    public struct EdgeParams
    {
        public Int32 Vertex1;
        public Int32 Vertex2;
    }
}
