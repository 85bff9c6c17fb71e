/*
 * Binds the managed IHostApi interface to a native wrapper library through LibraryImport
 * declarations, and each import is paired with an explicit interface member that forwards to it.
 * Initialize installs a DllImport resolver that maps the logical library name to a file path
 * supplied by the caller, so it has to run before the first native call. Most members pass
 * arguments straight through, converting bool to and from Eltador.Marshaling.Bool. Some allocate
 * char buffers for the host to fill and turn them into strings, and the result-returning imports
 * are unwrapped with explicit casts or handed to enumerables together with their native cleanup.
 * The nested delegate types describe the stdcall callbacks the host invokes for notifications,
 * export traversal, property enumeration and file reads. The class holds no instance fields, so
 * every instance forwards to the same static imports.
 */
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Project;
using Eltador.Marshaling;
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi
{
    public partial class HostApi : IHostApi
    {
        /// <summary>
        /// Represents a method that reports project related events.
        /// </summary>
        /// <param name="notifId">Project event notification ID.</param>
        /// <param name="param">Can be added. To be further specified.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate HostApiErrCode ProjectEventHandlerMethod(
            API_NotifyEventID notifId,
            int param);

        /// <summary>
        /// Represents a method that reports 3D view related events.
        /// </summary>
        /// <param name="guid">Id of the element that changed.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnElementChangedMethod(in Guid guid);

        /// <summary>
        /// Represents a method that will be called when file location is needed.
        /// If the method returns true, the search will continue and another
        /// call to this method with another file will be issued.
        /// If the method returns false, no further calls will be issued.
        /// </summary>
        /// <param name="name">Absolute path to a file.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate Eltador.Marshaling.Bool OnFileMethod(
            [MarshalAs(UnmanagedType.LPWStr)]
            string name);

        /// <summary>
        /// Represent a method that will be called when project has some file as it's parent/origin.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnFileRead(nint buffer, uint size);

        /// <summary>
        /// Represents a method that reports events related to a change of the 3D
        /// projection settings (first person, perspective, drawing radius, field angle,
        /// axonometric projection ...) and/or the 3D view settings.
        /// </summary>
        /// <param name="camera">Current view settings. nullptr if not changed.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnCameraChangedMethod(
            in CameraInfo camera,
            Eltador.Marshaling.Bool sunChanged,
            API_SunAngleSettings_SunPositionOption sunPosOpt);

        /// <summary>
        /// Represents a method that reports model changes (geometry, elements, attributes...).
        /// </summary>
        /// <param name="reason">Cummulation of all the possible reasons, why the model changed since the last call.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnModelChangedMethod(ModelChangedReason reason);

        /// <summary>
        /// Represents a method that triggers dispatcher call to once the Archicad API loop is available
        /// - Will usually trigger on renderer requested state which is asynchronous to pooled dispatcher.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnDispatcher();

        /// <summary>
        /// Represents a method that reports a context menu command selected by the user.
        /// </summary>
        /// <param name="menuId">Resource ID of the selected menu.</param>
        /// <param name="menuItemIndex">One based index of the selected menu item.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void MenuMethod(short menuId, int menuItemIndex);

        /// <summary>
        /// Represents a method that reports current state of host application is about to change.
        /// This method is called from within CallbackScope::Leave method.
        /// </summary>
        /// <param name="numberOfItems">Number of items in the property list that must be freed.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnExportBeginMethod(uint numberOfItems);

        /// <summary>
        /// Represents a method that reports begining of exporting of a 3D element.
        /// </summary>
        /// <param name="guid">GUID of the 3D element.</param>
        /// <param name="genId">Generation ID of the 3D element.</param>
        /// <returns>Eltador.Marshaling.ExportAction</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate ExportAction OnElementBeginMethod(in Guid guid, uint genId);

        /// <summary>
        /// Represents a method that reports end of processing of the exported element.
        /// </summary>
        /// <param name="name">Name of the exported element.</param>
        /// <param name="layer">Layer details.</param>
        /// <param name="groups">Group details.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnElementEndMethod(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            in API_HierarchyElement layer,
            in UnmanagedSpan<API_HierarchyElement> groups);

        /// <summary>
        /// Represents a method that reports begining of exporting geometry of a 3D body.
        /// </summary>
        /// <param name="bodyIndex">An index of the piece of geometry.</param>
        /// <returns>Eltador.Marshaling.ExportAction</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate ExportAction OnBodyBeginMethod(int bodyIndex);

        /// <summary>
        /// Represents a method that reports end of processing of currently exported geometry of a 3D body.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnBodyEndMethod();

        /// <summary>
        /// Represents a method that reports a piece of 3D geometry currently exported.
        /// Reports all the vertices, UVs, polygons and edges together with their VectorParams, materials etc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnBodyGeometryDataMethod(
            int numVertices, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] VertexParams[] vertices,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] UvCoordinateParams[] uvs,
            int numPolygons, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] int[] polygonSizes,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] int[] polygonMaterials,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] VectorParams[] polygonNormals,
            int numEdges, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] int[] edges);
        /// <summary>
        /// Represents a method that reports begining of exporting of a light.
        /// </summary>
        /// <param name="lightParams">Information about the light source.</param>
        /// <param name="lightIndex">Index of the light source.</param>
        /// <returns>Eltador.Marshaling.ExportAction</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate ExportAction OnLightBeginMethod(
            in LightParams lightParams,
            int lightIndex);

        /// <summary>
        /// Represents a method that reports end of processing of a single light source.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnLightEndMethod();

        /// <summary>
        /// Represent a method that reports that parameter list of a 3D element that is being exported begins.
        /// </summary>
        /// <param name="parameterListGroup">Group of (visible) 3D elements that is being exported.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnParameterListMethod(in API_ParameterListGroup parameterListGroup);

        /// <summary>
        /// Represent a method that reports that eltador asset of a 3D element that is being exported begins.
        /// </summary>
        /// <param name="guid">The GUID of the 3D element.</param>
        /// <param name="genId">Generation ID of the 3D element.</param>
        /// <param name="placedAsset">The eltador data of placed asset.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate ExportAction OnEltadorAsset(in Guid guid, uint genId, in EltadorPlacedAssetData placedAsset);

        /// <summary>
        /// Represent a method that reports that location of a 3D element that is being exported begins.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate ExportAction OnLocation();

        /// <summary>
        /// Represents a method that reports existance of an integer property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="groupName">The property group name.</param>
        /// <param name="value">The property value.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnIntegerProperty(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string groupName,
            int value);

        /// <summary>
        /// Represents a method that reports existance of a double property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="groupName">The property group name.</param>
        /// <param name="value">The property value.</param>
        /// <param name="mesaureType">The <see cref="API_PropertyMeasureType"/>.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnDoubleProperty(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string groupName,
            double value,
            API_PropertyMeasureType mesaureType
        );

        /// <summary>
        /// Represents a method that reports existance of a boolean property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="groupName">The property group name.</param>
        /// <param name="value">The property value.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnBoolProperty(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string groupName,
            Eltador.Marshaling.Bool value
        );

        /// <summary>
        /// Represents a method that reports existance of a string property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="groupName">The property group name.</param>
        /// <param name="value">The property value.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnStringProperty(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string groupName,
            [MarshalAs(UnmanagedType.LPWStr)] string value
        );

        /// <summary>
        /// Represents a method that reports existance of a GUID property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="groupName">The property group name.</param>
        /// <param name="value">The property value.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void OnGuidProperty(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string groupName,
            in Guid value
        );

        /// <summary>
        /// Represents a method that reports changes in the Navigator
        /// </summary>
        /// <param name="viewEvent">What kind of change happened in the Navigator</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate HostApiErrCode ViewEventHandlerMethod(
            in API_NotifyViewEventType viewEvent
        );

        /// <summary>
        /// Represents a method that will be called when the application shuts down.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void ShutdownMethod();

        /// <summary>
        /// Represents a method that will be called when a material is filtered.
        /// Returns true if the material is accepted and False if the material should be filtered
        /// </summary>
        /// <param name="materialName">material name to be procesed.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate Eltador.Marshaling.Bool MaterialFilterMethod(
            [MarshalAs(UnmanagedType.LPWStr)] string materialName);

        /// <summary>
        /// Represents a method that wraps an undoable action and will be called on the main thread
        /// inside an Undo scope.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate HostApiErrCode UndoableCallback();

        /// <summary>
        /// Represents a cleanup method handed out by the host.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void CallbackMethod();

        /// <summary>
        /// Logical name shared by every import in this class and compared against by the resolver
        /// in Initialize. Once Initialize has run, the file actually loaded is the path given
        /// there, so this string does not have to match a file on disk.
        /// </summary>
        private const string LibName = "Archicad_Eltador_Wrapper";

        /// <summary>
        /// Takes no arguments and returns only a status code. IHostApi.InitializeUi forwards to it
        /// unchanged.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode InitializeUi();


        /// <summary>
        /// Returns a wrapped result instead of a bare status code. ApiCallResultMarshaller turns
        /// the single native result into ApiCallResult&lt;ProjectParams&gt;, and the interface
        /// member checks it with IsOk before unwrapping.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        private static partial ApiCallResult<ProjectParams> ACWAPI_Environment_Project();

        /// <summary>
        /// The flag crosses as Eltador.Marshaling.Bool through BoolMarshaller because LibraryImport
        /// requires bool parameters to have an explicit native form. The interface member converts
        /// its bool argument with an explicit cast before calling this.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Environment_Change3DProjectionSets(
            in ProjectionInfoParams projection3DInfo,
            [MarshalUsing(typeof(BoolMarshaller))] Eltador.Marshaling.Bool switchOnlyAxonoOrPersp);

        /// <summary>
        /// Writes the projection settings through an out parameter. Together with
        /// Change3DProjectionSets, a caller can read the struct, edit it and write it back.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Environment_Get3DProjectionSets(
            out ProjectionInfoParams projection3DInfo);

        /// <summary>
        /// Like the other environment getters, the struct is written through an out parameter, and
        /// the returned code tells whether its contents can be used.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Environment_GetPlaceSets(out API_PlaceInfo placeInfo);

        /// <summary>
        /// Sun angle settings come back through an out parameter. The status code has to be checked
        /// before the struct is read.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Environment_GetSunAngleSets(out SunAngleSettings sunAngleSettings);

        /// <summary>
        /// 3D window settings come back through an out parameter, following the same pattern as the
        /// getters above.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Environment_Get3DWindowSets(out API_3DWindowInfo windowInfo);


        /// <summary>
        /// Identifies the menu item by a short resource ID and an int index, the same parameter
        /// types MenuMethod uses when it reports a selection.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_IO_SetMenuItemFlags(
            short menuResId, int itemIndex, API_MenuItemFlags itemFlags
        );

        /// <summary>
        /// The text is passed as a UTF-16 pointer to the managed string, which stays valid only
        /// while this call runs.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_IO_SetMenuItemText(
            short menuResId, int itemIndex, string text
        );

        /// <summary>
        /// Unlike the menu setters, the toolbar item index here is a short. The enabled flag goes
        /// through BoolMarshaller.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_IO_SetToolBarItemIsEnabled(
            short toolBarResId, short itemIndex, [MarshalUsing(typeof(BoolMarshaller))] Eltador.Marshaling.Bool isEnabled
        );

        /// <summary>
        /// Same addressing as SetToolBarItemIsEnabled. The interface member casts the managed bool
        /// to Eltador.Marshaling.Bool before the call.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_IO_SetToolBarItemIsChecked(
            short toolBarResId, short itemIndex, [MarshalUsing(typeof(BoolMarshaller))] Eltador.Marshaling.Bool isChecked
        );


        /// <summary>
        /// The parent item is passed by ref, so the caller's current struct travels in and the host
        /// writes the found parent back into the same storage.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorParentItem(
            in Guid guid, ref API_NavigatorItem parent
        );

        /// <summary>
        /// First half of a count-then-fetch pair: the child count returned here tells how many
        /// elements to allocate before calling GetNavigatorChildrenItems.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorChildNum(
            in API_NavigatorItem parent,
            out int num
        );

        /// <summary>
        /// [Out] on the array makes the marshaller copy the elements written by the host back into
        /// the managed array after the call. The array has to be allocated beforehand, and
        /// numberOfChildren tells the host its length.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorChildrenItems(
            in API_NavigatorItem item,
            int numberOfChildren,
            [Out]
            API_NavigatorItem[] children
        );

        /// <summary>
        /// Looks up an item by GUID. The result is written into the ref struct the caller supplies.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorItem(
            in Guid guid, ref API_NavigatorItem navigatorItem
        );

        /// <summary>
        /// Reads the view belonging to a navigator item into the ref struct the caller passes.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorView(
            in API_NavigatorItem navigatorItem, ref API_NavigatorView navigatorView
        );

        /// <summary>
        /// The set is filled in through ref. The index is a native-sized integer, unlike the int
        /// counts the other navigator calls use.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_GetNavigatorSet(
            ref API_NavigatorSet navigatorSet, nint index
        );

        /// <summary>
        /// [In] on the GUID array means its contents are copied to the host only and never copied
        /// back. The item and view go by ref, so the host can update both.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_NewNavigatorView(
            ref API_NavigatorItem navigatorItem,
            ref API_NavigatorView navigatorView,
            [In]
            Guid[] parentAndChildGuids
        );

        /// <summary>
        /// Removes a navigator view by its GUID. Only a status code comes back.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_DeleteNavigatorView(
            in Guid viewId
        );

        /// <summary>
        /// Passes the item by ref, so any changes the host makes to the struct are visible to the
        /// caller afterwards.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_ChangeNavigatorItem(
            ref API_NavigatorItem navigatorItem
        );

        /// <summary>
        /// Fetch half of a search pair: SearchNavigatorItemNum supplies the count, and this call
        /// fills a preallocated array of that length, copied back because of [Out].
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_SearchNavigatorItem(
            in API_NavigatorItem item,
            int numberOfItems,
            [Out]
            API_NavigatorItem[] items
        );

        /// <summary>
        /// Reports how many items match the template item. Use it to size the array before
        /// SearchNavigatorItem.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_SearchNavigatorItemNum(
            in API_NavigatorItem item,
            out int numberOfItems
        );

        /// <summary>
        /// Moves an item relative to a parent and a child item, each given by GUID. All three are
        /// passed by readonly reference.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Navigator_SetNavigatorItemPosition(
            in Guid source,
            in Guid parent,
            in Guid child
        );

        /// <summary>
        /// Returns a status code, whereas its counterpart ACWAPI_UnpinSight returns nothing.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_PinSight();

        /// <summary>
        /// Declared void, so a failed unpin cannot be reported to the caller.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial void ACWAPI_UnpinSight();

        /// <summary>
        /// The out flag is read back through BoolMarshaller. The interface member hands
        /// Eltador.Marshaling.Bool through as is, instead of converting it to bool as other members
        /// do.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_IsCurrentDatabase3D([MarshalUsing(typeof(BoolMarshaller))] out Eltador.Marshaling.Bool is3D);

        /// <summary>
        /// Takes eleven callback delegates. The marshaller turns each into a function pointer and
        /// keeps it alive only for the duration of this call. If the host invoked any of them after
        /// the call returned, the caller would have to keep those delegates referenced itself.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_ExportElement(
            in Guid exportGuid,
            OnExportBeginMethod onExportBegin,
            OnElementBeginMethod onElementBegin,
            OnElementEndMethod onElementEnd,
            OnBodyBeginMethod onBodyBegin,
            OnBodyEndMethod onBodyEnd,
            OnBodyGeometryDataMethod onBodyGeometryData,
            OnLightBeginMethod onLightBegin,
            OnLightEndMethod onLightEnd,
            OnParameterListMethod onParameterList,
            OnEltadorAsset onEltadorAsset,
            OnLocation onLocation);

        /// <summary>
        /// No buffer length is passed. The interface member always supplies a 256-char array, so
        /// the host has no size to check against.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_GetCategoryName(in Guid elementId, Span<char> categoryName);

        /// <summary>
        /// Unlike GetCategoryName, the buffer capacity is passed explicitly, and the host may
        /// return a cleanup delegate, which can be null, for the caller to invoke.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_GetElementName(
            in Guid id,
            Span<char> elementName,
            long elementNameCapacity,
            out CallbackMethod? cleanup
        );

        /// <summary>
        /// Returns the element count through an out parameter, together with the status code.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_GetNumberOfElements(out int numOfElements);

        /// <summary>
        /// The delegate is marshalled to a function pointer that is kept alive only during this
        /// call. If the host keeps it for later notifications, the caller must hold a reference
        /// until ACWAPI_UnregisterElementObserver runs.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_RegisterElementObserver(
            OnElementChangedMethod onElementChanged
        );

        /// <summary>
        /// Takes no arguments, so it cannot identify a particular observer; only one element
        /// observer is addressed.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_UnregisterElementObserver();

        /// <summary>
        /// The host calls onFile once per file and stops as soon as the callback returns false, as
        /// the OnFileMethod contract describes.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_EnumerateAllFiles(OnFileMethod onFile);

        /// <summary>
        /// Reads the current camera into an out struct. Check the status code before using it.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_GetCurrentSight(out CameraInfo cameraInfo);

        /// <summary>
        /// The location goes as a UTF-16 string. File contents reach the managed side only through
        /// onFileRead, as a pointer and a byte count.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_ReadFile(string location, OnFileRead onFileRead);

        /// <summary>
        /// Registers a camera callback. The same lifetime rule as the other observer registrations
        /// applies if the host keeps the pointer beyond this call.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_RegisterSightObserver(OnCameraChangedMethod onCameraChanged);

        /// <summary>
        /// Registers the model change callback. It is paired with ACWAPI_UnregisterModelObserver
        /// and ACWAPI_AttachModelObserver, which take no arguments.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_RegisterModelObserver(OnModelChangedMethod onModelChanged);

        /// <summary>
        /// Takes no delegate, so it acts on whatever model observer registration the host currently
        /// holds.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_UnregisterModelObserver();

        /// <summary>
        /// Takes no arguments and returns only a status code.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_AttachModelObserver();


        /// <summary>
        /// Places an asset from the data struct, with the parametric options passed as a UTF-16
        /// string.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ELTADOR_PlaceAsset(
            in EltadorAssetData data,
            string parametricOptionsData);

        /// <summary>
        /// Same as ELTADOR_PlaceAsset, but adds a transform passed by readonly reference to
        /// position the placement.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ELTADOR_PlaceAssetAt(
            in EltadorAssetData data,
            in ArchicadTransform transform,
            string parametricOptionsData);

        /// <summary>
        /// Identifies the element to delete only by its GUID.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ELTADOR_DeleteAsset(
            in Guid elementId);

        /// <summary>
        /// Changes an existing element's transform and parametric options in one call. The element
        /// is addressed by GUID.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ELTADOR_ModifyAsset(
            in Guid elementId, in ArchicadTransform transform, string parametricOptionsData);

        /// <summary>
        /// The callback is marshalled for the duration of this call. Any work it does and its
        /// returned code travel back through the host inside the named undo scope.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_ExecuteInUndoScope(string undoName, UndoableCallback callback);

        /// <summary>
        /// The byte count is passed separately because the array crosses as a plain pointer. The
        /// interface member always passes the full array length.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_StoreDataInProject(
            string name, [In] byte[] data, int length
        );

        /// <summary>
        /// First of three calls for reading stored entries: get the count, read each name by index,
        /// then fetch its bytes by name.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_GetStoredDataCount(out uint count);

        /// <summary>
        /// The returned string uses the custom NonFreeingUtf16StringMarshaller instead of the plain
        /// UTF-16 option, and the outer ApiCallResultMarshaller wraps it together with the status.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Custom,
            StringMarshallingCustomType = typeof(NonFreeingUtf16StringMarshaller))]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        private static partial ApiCallResult<string> ACWAPI_GetStoredDataNameAt(uint index);

        /// <summary>
        /// Two marshallers stack: ApiCallResultMarshaller handles the result wrapper, and
        /// ElementIndirectionDepth = 1 applies ByteArrayMarshaller to the byte[] value inside it.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        [return: MarshalUsing(typeof(ByteArrayMarshaller), ElementIndirectionDepth = 1)]
        private static partial ApiCallResult<byte[]> ACWAPI_GetStoredData(string name);

        /// <summary>
        /// Deletes a stored entry by name. Only a status code comes back.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_DeleteStoredData(string name);

        /// <summary>
        /// The dispatcher delegate is stored natively and invoked later, when
        /// ELTADOR_TriggerDispatcherCallback is used, so it must outlive the registration.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ELTADOR_RegisterDispatcherCallback(OnDispatcher onDispatcher);

        /// <summary>
        /// Asks the host to invoke the delegate registered through
        /// ELTADOR_RegisterDispatcherCallback. Calling it before any registration leaves the host
        /// nothing to invoke.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ELTADOR_TriggerDispatcherCallback();

        /// <summary>
        /// Returns a raw native handle, not a status code, so any failure shows only in the handle
        /// value.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial nint ACWAPI_GetMainWindow();

        /// <summary>
        /// The three version parts arrive through separate out parameters of different widths:
        /// ushort, short and int.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_GetVersion(out ushort mainVersion, out short releaseVersion, out int buildNum);

        /// <summary>
        /// The host reports each property through the callback that matches its value type:
        /// integer, double, bool, string or GUID. All five delegates must be supplied for the call.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_GetPropertiesForElement(
            in Guid guid,
            OnIntegerProperty onIntegerProperty,
            OnDoubleProperty onDoubleProperty,
            OnBoolProperty onBoolProperty,
            OnStringProperty onStringProperty,
            OnGuidProperty onGuidProperty
            );


        /// <summary>
        /// Registers the shutdown and menu callbacks in one call and returns a native-sized value
        /// instead of a status code.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial nint InitializeHostEnvironment(
            ShutdownMethod shutdown,
            MenuMethod menu
        );

        /// <summary>
        /// All three strings are marshalled as UTF-16. The return value is the index of the button
        /// the user pressed, not a status code.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial ACWAPI_MessageBox.ButtonIndex ACWAPI_ShowSimpleMessageBox(
            string text,
            string headline,
            string title,
            ACWAPI_MessageBox.Type messageType);

        /// <summary>
        /// Switches to the view identified by the given GUID.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Automate_GoToView(in Guid guid);

        /// <summary>
        /// Selects the view to change to by name, passed as UTF-16.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_ExecuteViewChange(string viewName);

        /// <summary>
        /// Reads an image stored in a GSM file by its numeric identifier. The bytes are delivered
        /// through onFileRead, as with ACWAPI_ReadFile.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ACWAPI_ReadImageFromGSMFile(string gsmFileName, uint imageIdentifier, OnFileRead onFileRead);

        /// <summary>
        /// Returns uniqueness through an out Bool read by BoolMarshaller. The interface member
        /// converts it to a managed bool.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ELTADOR_ValidateTextureNameUniqueness(
            string textureName, [MarshalUsing(typeof(BoolMarshaller))] out Eltador.Marshaling.Bool isUnique);

        /// <summary>
        /// Same buffer contract as ACWAPI_GetElementName: the host writes at most capacity chars, terminator included.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        private static partial HostApiErrCode ELTADOR_CreateEmbeddedImage(string imageFilePath, Span<char> libraryPath, int capacity);

        /// <summary>
        /// Passes the name straight through to the native call.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_ExecuteViewChange(string viewName) =>
            ACWAPI_ExecuteViewChange(viewName);

        /// <summary>
        /// Forwards all arguments unchanged. The onFileRead delegate is kept alive by the
        /// marshaller for the duration of the call.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_ReadImageFromGSMFile(string gsmFileName, uint imageIdentifier, OnFileRead onFileRead) =>
            ACWAPI_ReadImageFromGSMFile(gsmFileName, imageIdentifier, onFileRead);

        /// <summary>
        /// Converts the native Bool result to a managed bool for callers of IHostApi.
        /// </summary>
        HostApiErrCode IHostApi.ELTADOR_ValidateTextureNameUniqueness(string textureName, out bool isUnique)
        {
            // The native flag goes into a local first, because the out parameter types differ
            // between the import and the interface.
            var result = ELTADOR_ValidateTextureNameUniqueness(textureName, out Eltador.Marshaling.Bool unique);
            // Assigned whatever the returned code, so callers should check the result before
            // trusting isUnique.
            isUnique = unique;
            // Returns the native status code unchanged.
            return result;
        }

        /// <summary>
        /// Adapts the span-based import to a StringBuilder interface. The host fills a temporary
        /// char array, and its text then replaces the builder's contents.
        /// </summary>
        HostApiErrCode IHostApi.ELTADOR_CreateEmbeddedImage(string imageFilePath, System.Text.StringBuilder libraryPath, int capacity)
        {
            // Allocates exactly capacity chars, all initialized to zero, so a capacity of 260
            // gives a 260-char buffer, and the same number is passed to the host as its limit.
            var buffer = new char[capacity];
            // The array converts implicitly to the Span<char> the import expects.
            var result = ELTADOR_CreateEmbeddedImage(imageFilePath, buffer, capacity);
            // The builder is cleared first, so it holds only the converted buffer and nothing from
            // earlier use. This happens even if the call failed.
            libraryPath.Clear().Append(StringUtils.StringFromNullTerminatedSpan(buffer));
            // Returns the native status code unchanged; the builder has already been updated
            // regardless of it.
            return result;
        }

        /// <summary>
        /// eventTypes selects which project events reach handlerProc. The marshaller keeps the
        /// delegate alive only during this call, so if the host stores it the caller must keep it
        /// referenced.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Notify_CatchProjectEvent(
            API_NotifyEventID eventTypes,
            ProjectEventHandlerMethod handlerProc
        );

        /// <summary>
        /// Like CatchProjectEvent, but the events are scoped to a navigator map ID. The same
        /// delegate lifetime rule applies.
        /// </summary>
        [LibraryImport(LibName)]
        private static partial HostApiErrCode ACWAPI_Notify_CatchViewEvent(
            API_NotifyViewEventID eventTypes,
            API_NavigatorMapID mapId,
            ViewEventHandlerMethod handlerProc
        );


        /// <summary>
        /// Uses ScopedApiCallResultMarshaller instead of ApiCallResultMarshaller, so the result
        /// carries a Cleanup alongside the index array decoded by MaterialIndexArrayMarshaller.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ScopedApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        [return: MarshalUsing(typeof(Marshaling.Materials.MaterialIndexArrayMarshaller), ElementIndirectionDepth = 1)]
        private static partial ScopedApiCallResult<LibraryMaterialIndex[]> ACWAPI_GetLibraryMaterialIndexArray();

        /// <summary>
        /// Wraps the scoped result in an enumerable instead of returning a plain array.
        /// </summary>
        MaterialIndexEnumberable<LibraryMaterialIndex> IHostApi.ACWAPI_GetLibraryMaterialIndexArray() {
            // The native array and its cleanup arrive together in one scoped result.
            var result = ACWAPI_GetLibraryMaterialIndexArray();

            // Cleanup is not invoked here; it is handed to the enumerable together with the
            // indices, which takes over releasing the native array.
            return new MaterialIndexEnumberable<LibraryMaterialIndex>(result.Value, result.Cleanup);
        }

        /// <summary>
        /// Same marshalling as the library variant, but for view material indices.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ScopedApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        [return: MarshalUsing(typeof(Marshaling.Materials.MaterialIndexArrayMarshaller), ElementIndirectionDepth = 1)]
        private static partial ScopedApiCallResult<ViewMaterialIndex[]> ACWAPI_GetViewMaterialIndexArray();

        /// <summary>
        /// Mirrors the library variant: result.Cleanup goes to the enumerable instead of being
        /// called here.
        /// </summary>
        MaterialIndexEnumberable<ViewMaterialIndex> IHostApi.ACWAPI_GetViewMaterialIndexArray() {
            // Both the indices and the Cleanup come from this single scoped result.
            var result = ACWAPI_GetViewMaterialIndexArray();

            // The enumerable receives the cleanup, so it owns the release of the native array from
            // here on.
            return new MaterialIndexEnumberable<ViewMaterialIndex>(result.Value, result.Cleanup);
        }

        /// <summary>
        /// The filter is nullable, so callers may pass null instead of supplying a material filter.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        private static partial ApiCallResult<ArchicadMaterialData> ACWAPI_ReadLibraryMaterialData(uint index, MaterialFilterMethod? filter);

        /// <summary>
        /// The explicit conversion defined on ApiCallResult unwraps the value. That conversion
        /// decides what a failed call produces, since this member does not check IsOk.
        /// </summary>
        ArchicadMaterialData IHostApi.ACWAPI_ReadLibraryMaterialData(uint index, MaterialFilterMethod? filter) =>
            (ArchicadMaterialData)ACWAPI_ReadLibraryMaterialData(index, filter);

        /// <summary>
        /// Same as ACWAPI_ReadLibraryMaterialData, but indexes view materials instead of library
        /// materials.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        private static partial ApiCallResult<ArchicadMaterialData> ACWAPI_ReadViewMaterialData(uint index, MaterialFilterMethod? filter);

        /// <summary>
        /// Unwraps through the same explicit conversion as the library read, without checking IsOk
        /// first.
        /// </summary>
        ArchicadMaterialData IHostApi.ACWAPI_ReadViewMaterialData(uint index, MaterialFilterMethod? filter) =>
            (ArchicadMaterialData)ACWAPI_ReadViewMaterialData(index, filter);

        /// <summary>
        /// The input struct goes by readonly reference, and the host returns a new
        /// EltadorMaterialTextureData wrapped in an ApiCallResult.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        private static unsafe partial ApiCallResult<EltadorMaterialTextureData> ACWAPI_ReadTextureDataContent(
            in EltadorMaterialTextureData input);

        /// <summary>
        /// Passes input by reference and unwraps the result with an explicit cast.
        /// </summary>
        EltadorMaterialTextureData IHostApi.ACWAPI_ReadTextureDataContent(in EltadorMaterialTextureData input) =>
            (EltadorMaterialTextureData)ACWAPI_ReadTextureDataContent(in input);

        /// <summary>
        /// WriteMaterialResultMarshaller is applied to the inner value through
        /// ElementIndirectionDepth = 1, while ApiCallResultMarshaller handles the wrapper.
        /// </summary>
        [LibraryImport(LibName)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        [return: MarshalUsing(typeof(Marshaling.Materials.WriteMaterialResultMarshaller), ElementIndirectionDepth = 1)]
        private static unsafe partial ApiCallResult<WriteMaterialResult> ACWAPI_WriteMaterialData(
            in ArchicadMaterialData materialData);

        /// <summary>
        /// Unwraps the write result with the explicit conversion on ApiCallResult.
        /// </summary>
        WriteMaterialResult IHostApi.ACWAPI_WriteMaterialData(in ArchicadMaterialData materialData) =>
            (WriteMaterialResult)ACWAPI_WriteMaterialData(in materialData);

        /// <summary>
        /// Looks materials up by a UTF-16 name and returns an index array decoded by
        /// MaterialIndexArrayMarshaller. It uses the non-scoped result, so no cleanup comes back.
        /// </summary>
        [LibraryImport(LibName, StringMarshalling = StringMarshalling.Utf16)]
        [return: MarshalUsing(typeof(ApiCallResultMarshaller<,>), ConstantElementCount = 1)]
        [return: MarshalUsing(typeof(Marshaling.Materials.MaterialIndexArrayMarshaller), ElementIndirectionDepth = 1)]
        private static partial ApiCallResult<LibraryMaterialIndex[]> ACWAPI_GetLibraryMaterialIndices(string name);

        /// <summary>
        /// The cast yields the array directly, unlike the scoped index calls, which return
        /// enumerables with a cleanup.
        /// </summary>
        LibraryMaterialIndex[] IHostApi.ACWAPI_GetLibraryMaterialIndices(string name) =>
            (LibraryMaterialIndex[])ACWAPI_GetLibraryMaterialIndices(name);

        /// <summary>
        /// Must run before any import above is first used, because the resolver is consulted only
        /// when the runtime first loads the library. SetDllImportResolver throws if a resolver is
        /// already set for this assembly, so calling this twice fails.
        /// </summary>
        public static void Initialize(string filename)
        {
            // Registered for the whole assembly that contains HostApi, so every LibraryImport in
            // that assembly passes through this lambda.
            NativeLibrary.SetDllImportResolver(typeof(HostApi).Assembly, (libraryName, assembly, searchPath) =>
            {
                // Returning IntPtr.Zero tells the runtime to fall back to its default probing for
                // any library other than LibName.
                if (libraryName != LibName)
                    return IntPtr.Zero;

                // Loads the caller-supplied path using the import's own assembly and search path.
                // If the file cannot be found, NativeLibrary.Load throws here, at the first native
                // call.
                return NativeLibrary.Load(filename, assembly, searchPath);
            });
        }


        /// <summary>
        /// Forwards both delegates and returns the native value without interpreting it.
        /// </summary>
        nint IHostApi.InitializeHostEnvironment(ShutdownMethod shutdown, MenuMethod menu) =>
            InitializeHostEnvironment(shutdown, menu);

        HostApiErrCode IHostApi.InitializeUi() =>
            InitializeUi();

        ACWAPI_MessageBox.ButtonIndex IHostApi.ACWAPI_ShowSimpleMessageBox(string text, string headline, string title, ACWAPI_MessageBox.Type messageType) =>
            ACWAPI_ShowSimpleMessageBox(text, headline, title, messageType);

        HostApiErrCode IHostApi.ACWAPI_Automate_GoToView(in Guid guid) =>
            ACWAPI_Automate_GoToView(in guid);

        /// <summary>
        /// Unlike the cast-based wrappers, this checks IsOk and returns null on failure, even
        /// though the return type is declared non-nullable.
        /// </summary>
        ProjectParams IHostApi.ACWAPI_Environment_Project()
        {
            // The pattern match binds the result and tests IsOk in one condition, so the
            // conversion runs only on success.
            if (ACWAPI_Environment_Project() is var result && result.IsOk()) {
                // Explicit conversion from the wrapper to ProjectParams, reached only after IsOk
                // passed.
                return (ProjectParams)result;
            }

            // The null-forgiving operator hides the null from the compiler, so callers must still
            // check for null.
            return null!;
        }

        HostApiErrCode IHostApi.ACWAPI_Notify_CatchProjectEvent(API_NotifyEventID eventTypes, ProjectEventHandlerMethod handlerProc) =>
            ACWAPI_Notify_CatchProjectEvent(eventTypes, handlerProc);

        HostApiErrCode IHostApi.ACWAPI_Notify_CatchViewEvent(API_NotifyViewEventID eventTypes, API_NavigatorMapID mapId, ViewEventHandlerMethod handlerProc) =>
            ACWAPI_Notify_CatchViewEvent(eventTypes, mapId, handlerProc);

        /// <summary>
        /// The bool is cast to Eltador.Marshaling.Bool so BoolMarshaller can pass it with a defined
        /// native form.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_Environment_Change3DProjectionSets(in ProjectionInfoParams projection3DInfo, bool switchOnlyAxonoOrPersp) =>
            ACWAPI_Environment_Change3DProjectionSets(in projection3DInfo, (Eltador.Marshaling.Bool)switchOnlyAxonoOrPersp);

        HostApiErrCode IHostApi.ACWAPI_Environment_Get3DProjectionSets(out ProjectionInfoParams projection3DInfo) =>
            ACWAPI_Environment_Get3DProjectionSets(out projection3DInfo);

        HostApiErrCode IHostApi.ACWAPI_Environment_GetPlaceSets(out API_PlaceInfo placeInfo) =>
            ACWAPI_Environment_GetPlaceSets(out placeInfo);

        HostApiErrCode IHostApi.ACWAPI_Environment_GetSunAngleSets(out SunAngleSettings sunAngleSettings) =>
            ACWAPI_Environment_GetSunAngleSets(out sunAngleSettings);

        HostApiErrCode IHostApi.ACWAPI_Environment_Get3DWindowSets(out API_3DWindowInfo windowInfo) =>
            ACWAPI_Environment_Get3DWindowSets(out windowInfo);

        HostApiErrCode IHostApi.ACWAPI_IO_SetMenuItemFlags(short menuResId, int itemIndex, API_MenuItemFlags itemFlags) =>
            ACWAPI_IO_SetMenuItemFlags(menuResId, itemIndex, itemFlags);

        HostApiErrCode IHostApi.ACWAPI_IO_SetMenuItemText(short menuResId, int itemIndex, string text) =>
            ACWAPI_IO_SetMenuItemText(menuResId, itemIndex, text);

        /// <summary>
        /// Converts the managed bool explicitly before it crosses to the host.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_IO_SetToolBarItemIsEnabled(short toolBarResId, short itemIndex, bool isEnabled) =>
            ACWAPI_IO_SetToolBarItemIsEnabled(toolBarResId, itemIndex, (Eltador.Marshaling.Bool)isEnabled);

        HostApiErrCode IHostApi.ACWAPI_IO_SetToolBarItemIsChecked(short toolBarResId, short itemIndex, bool isChecked) =>
            ACWAPI_IO_SetToolBarItemIsChecked(toolBarResId, itemIndex, (Eltador.Marshaling.Bool)isChecked);

        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorParentItem(in Guid guid, ref API_NavigatorItem parent) =>
            ACWAPI_Navigator_GetNavigatorParentItem(in guid, ref parent);

        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorChildNum(in API_NavigatorItem parent, out int num) =>
            ACWAPI_Navigator_GetNavigatorChildNum(in parent, out num);

        /// <summary>
        /// The interface takes the array by ref, but only the array object is passed on. The host
        /// fills its elements in place, and the caller's reference is never replaced.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorChildrenItems( in API_NavigatorItem item, int numberOfChildren, ref API_NavigatorItem[] children) =>
            ACWAPI_Navigator_GetNavigatorChildrenItems(in item, numberOfChildren, children);

        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorItem(in Guid guid, ref API_NavigatorItem navigatorItem) =>
            ACWAPI_Navigator_GetNavigatorItem(in guid, ref navigatorItem);

        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorView(in API_NavigatorItem navigatorItem, ref API_NavigatorView navigatorView) =>
            ACWAPI_Navigator_GetNavigatorView(in navigatorItem, ref navigatorView);

        HostApiErrCode IHostApi.ACWAPI_Navigator_GetNavigatorSet( ref API_NavigatorSet navigatorSet, nint index) =>
            ACWAPI_Navigator_GetNavigatorSet(ref navigatorSet, index);

        /// <summary>
        /// The GUID array is forwarded as given, copied in only because of [In] on the import.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_Navigator_NewNavigatorView( ref API_NavigatorItem navigatorItem, ref API_NavigatorView navigatorView, Guid[] parentAndChildGuids) =>
            ACWAPI_Navigator_NewNavigatorView(ref navigatorItem, ref navigatorView, parentAndChildGuids);

        HostApiErrCode IHostApi.ACWAPI_Navigator_DeleteNavigatorView(in Guid viewId) =>
            ACWAPI_Navigator_DeleteNavigatorView(in viewId);

        HostApiErrCode IHostApi.ACWAPI_Navigator_ChangeNavigatorItem(ref API_NavigatorItem navigatorItem) =>
            ACWAPI_Navigator_ChangeNavigatorItem(ref navigatorItem);

        /// <summary>
        /// As with GetNavigatorChildrenItems, the ref array is passed by value, so only its
        /// preallocated elements are filled.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_Navigator_SearchNavigatorItem(in API_NavigatorItem item, int numberOfItems, ref API_NavigatorItem[] items) =>
            ACWAPI_Navigator_SearchNavigatorItem(in item, numberOfItems, items);

        HostApiErrCode IHostApi.ACWAPI_Navigator_SearchNavigatorItemNum(in API_NavigatorItem item, out int numberOfItems) =>
            ACWAPI_Navigator_SearchNavigatorItemNum(in item, out numberOfItems);

        HostApiErrCode IHostApi.ACWAPI_Navigator_SetNavigatorItemPosition(in Guid source, in Guid parent, in Guid child) =>
            ACWAPI_Navigator_SetNavigatorItemPosition(in source, in parent, in child);

        HostApiErrCode IHostApi.ACWAPI_PinSight() =>
            ACWAPI_PinSight();

        void IHostApi.ACWAPI_UnpinSight() =>
            ACWAPI_UnpinSight();

        /// <summary>
        /// Passes the native Bool through unchanged instead of converting it to bool.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_IsCurrentDatabase3D(out Eltador.Marshaling.Bool is3D) =>
            ACWAPI_IsCurrentDatabase3D(out is3D);

        /// <summary>
        /// Forwards all eleven callbacks in the same order the import declares them.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_ExportElement(in Guid exportGuid,
            OnExportBeginMethod onExportBegin,
            OnElementBeginMethod onElementBegin,
            OnElementEndMethod onElementEnd,
            OnBodyBeginMethod onBodyBegin,
            OnBodyEndMethod onBodyEnd,
            OnBodyGeometryDataMethod onBodyGeometryData,
            OnLightBeginMethod onLightBegin,
            OnLightEndMethod onLightEnd,
            OnParameterListMethod onParameterList,
            OnEltadorAsset onEltadorAsset,
            OnLocation onLocation) =>
            ACWAPI_ExportElement(in exportGuid,
                onExportBegin,
                onElementBegin,
                onElementEnd,
                onBodyBegin,
                onBodyEnd,
                onBodyGeometryData,
                onLightBegin,
                onLightEnd,
                onParameterList,
                onEltadorAsset,
                onLocation);

        /// <summary>
        /// Allocates a fixed 256-char buffer, because the import takes no capacity argument.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_GetCategoryName(in Guid elementId, out string categoryName) {
            // The new array is all zeros, so if the host writes nothing the conversion reads only
            // zero chars.
            var category = new char[256];
            // The array converts implicitly to Span<char> for the host to fill.
            var result = ACWAPI_GetCategoryName(in elementId, category);
            // Converts the filled buffer with StringUtils.StringFromNullTerminatedSpan.
            // categoryName is assigned regardless of the returned code.
            categoryName = StringUtils.StringFromNullTerminatedSpan(category);
            // Returns the native status code; the caller decides whether categoryName can be used.
            return result;
        }

        /// <summary>
        /// The caller chooses the buffer size, and any cleanup delegate the host returns is passed
        /// back for the caller to invoke.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_GetElementName(in Guid id,
            long elementNameCapacity, out string elementName, out CallbackMethod? cleanup) {
            // Allocates a zeroed buffer of the requested length, so a capacity of 128 gives 128
            // chars. The same number goes to the host as its limit.
            var elementname = new char[elementNameCapacity];
            // The host fills the buffer and may set cleanup. Both go back through this call
            // unchanged.
            var result = ACWAPI_GetElementName(in id, elementname, elementNameCapacity, out cleanup);
            // Converted the same way as the category name, even when the call reports an error.
            elementName = StringUtils.StringFromNullTerminatedSpan(elementname);
            // Returns the native status code unchanged; elementName and cleanup have already been
            // set.
            return result;
        }

        HostApiErrCode IHostApi.ACWAPI_GetNumberOfElements(out int numOfElements) =>
            ACWAPI_GetNumberOfElements(out numOfElements);

        HostApiErrCode IHostApi.ACWAPI_RegisterElementObserver(OnElementChangedMethod onElementChanged) =>
            ACWAPI_RegisterElementObserver(onElementChanged);

        HostApiErrCode IHostApi.ACWAPI_UnregisterElementObserver() =>
            ACWAPI_UnregisterElementObserver();

        HostApiErrCode IHostApi.ACWAPI_EnumerateAllFiles(OnFileMethod onFile) =>
            ACWAPI_EnumerateAllFiles(onFile);

        HostApiErrCode IHostApi.ACWAPI_GetCurrentSight(out CameraInfo cameraInfo) =>
            ACWAPI_GetCurrentSight(out cameraInfo);

        HostApiErrCode IHostApi.ACWAPI_ReadFile(string location, OnFileRead onFileRead) =>
            ACWAPI_ReadFile(location, onFileRead);

        HostApiErrCode IHostApi.ACWAPI_RegisterSightObserver(OnCameraChangedMethod onCameraChanged) =>
            ACWAPI_RegisterSightObserver(onCameraChanged);

        HostApiErrCode IHostApi.ACWAPI_RegisterModelObserver(OnModelChangedMethod onModelChanged) =>
            ACWAPI_RegisterModelObserver(onModelChanged);

        HostApiErrCode IHostApi.ACWAPI_UnregisterModelObserver() =>
            ACWAPI_UnregisterModelObserver();

        HostApiErrCode IHostApi.ACWAPI_AttachModelObserver() =>
            ACWAPI_AttachModelObserver();

        HostApiErrCode IHostApi.ELTADOR_PlaceAsset(in EltadorAssetData data, string parametricOptionsData) =>
            ELTADOR_PlaceAsset(in data, parametricOptionsData);
        HostApiErrCode IHostApi.ELTADOR_PlaceAssetAt(in EltadorAssetData data, 
            in ArchicadTransform transform,
            string parametricOptionsData) =>
            ELTADOR_PlaceAssetAt(in data, in transform, parametricOptionsData);

        HostApiErrCode IHostApi.ELTADOR_DeleteAsset(
            in Guid elementId) =>
            ELTADOR_DeleteAsset(in elementId);

        HostApiErrCode IHostApi.ELTADOR_ModifyAsset(
            in Guid elementId, 
            in ArchicadTransform transform, 
            string parametricOptionsData) =>
            ELTADOR_ModifyAsset(in elementId, in transform, parametricOptionsData);

        HostApiErrCode IHostApi.ACWAPI_ExecuteInUndoScope(string undoName, UndoableCallback callback) =>
            ACWAPI_ExecuteInUndoScope(undoName, callback);

        /// <summary>
        /// Supplies the full array length as the byte count. A null array fails at data.Length
        /// before the native call is made.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_StoreDataInProject(string name, byte[] data) =>
            ACWAPI_StoreDataInProject(name, data, data.Length);

        HostApiErrCode IHostApi.ACWAPI_GetStoredDataCount(out uint count) =>
            ACWAPI_GetStoredDataCount(out count);

        /// <summary>
        /// The explicit conversion unwraps the name, and IsOk is not checked here.
        /// </summary>
        string IHostApi.ACWAPI_GetStoredDataNameAt(uint index) =>
            (string)ACWAPI_GetStoredDataNameAt(index);

        /// <summary>
        /// Unwraps the stored bytes by explicit conversion. The conversion on ApiCallResult
        /// determines what happens if the call failed.
        /// </summary>
        byte[] IHostApi.ACWAPI_GetStoredData(string name) =>
            (byte[])ACWAPI_GetStoredData(name);

        HostApiErrCode IHostApi.ACWAPI_DeleteStoredData(string name) =>
            ACWAPI_DeleteStoredData(name);

        /// <summary>
        /// Forwards the delegate. Per the note on the import, the host keeps it, so the caller must
        /// keep it referenced for as long as the registration is used.
        /// </summary>
        HostApiErrCode IHostApi.ELTADOR_RegisterDispatcherCallback(OnDispatcher onDispatcher) =>
            ELTADOR_RegisterDispatcherCallback(onDispatcher);

        /// <summary>
        /// Asks the host to invoke the dispatcher delegate registered earlier.
        /// </summary>
        HostApiErrCode IHostApi.ELTADOR_TriggerDispatcherCallback() =>
            ELTADOR_TriggerDispatcherCallback();

        nint IHostApi.ACWAPI_GetMainWindow() =>
            ACWAPI_GetMainWindow();

        /// <summary>
        /// Forwards the three out parameters directly to the import.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_GetVersion(out ushort mainVersion, out short releaseVersion, out int buildNum) =>
            ACWAPI_GetVersion(out mainVersion, out releaseVersion, out buildNum);

        /// <summary>
        /// Forwards the five typed property callbacks in the order the import declares them.
        /// </summary>
        HostApiErrCode IHostApi.ACWAPI_GetPropertiesForElement(in Guid guid,
            OnIntegerProperty onIntegerProperty,
            OnDoubleProperty onDoubleProperty,
            OnBoolProperty onBoolProperty,
            OnStringProperty onStringProperty,
            OnGuidProperty onGuidProperty) =>
            ACWAPI_GetPropertiesForElement(in guid,
                onIntegerProperty,
                onDoubleProperty,
                onBoolProperty,
                onStringProperty,
                onGuidProperty);

        /// <summary>
        /// Returns nothing, so a failed registration cannot be reported. The delegate is kept alive
        /// only during this call, so if the host keeps it the caller must hold a reference.
        /// </summary>
        [LibraryImport(LibName)]
        private static unsafe partial void RegisterLogger(HostApiLog.LogMethod logCallback);

        /// <summary>
        /// Forwards the logger delegate unchanged.
        /// </summary>
        void IHostApi.RegisterLogger(HostApiLog.LogMethod logCallback) =>
            RegisterLogger(logCallback);
    }
}
