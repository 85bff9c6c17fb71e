/*
 * Declares the native view entry points and the sequential structs that carry view lists, camera
 * data and heliodon settings across the boundary. View list changes arrive through one registered
 * ViewEventCallback. Per-view queries return either an Optional, which is a value with a flag, or
 * a BoxedOptional, which is a native pointer with its own cleanup. Views are addressed by int id,
 * while a captured view state travels as an opaque nint handle.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using ScriptApi = Eltador.Sollavex.Plugin.Api.Marshaling.NativeScriptApi;
using GlmSharp;
using Eltador.Marshaling;
using Eltador.Sollavex.Plugin.Api.Geolocation;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeViewApi
{
    /// <summary>
    /// Unmarshal copies the name into a managed string, so the resulting Models.ViewEntry does not
    /// point into the callback's native buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct ViewEntry
    {
        public readonly int Id;
        public readonly int SollavexViewId;
        public readonly Bool IsActive;
        public readonly UnmanagedSpan<char> Name;

        public ViewEntry(int id, int sollavexViewId, Bool isActive, UnmanagedSpan<char> name)
        {
            Id = id;
            SollavexViewId = sollavexViewId;
            IsActive = isActive;
            Name = name;
        }
        
        public Models.ViewEntry Unmarshal() =>
            new Models.ViewEntry(Id, SollavexViewId, IsActive, Name.GetString());
    }

    /// <summary>
    /// The field order is matrix, distance, clip rect, projection, while the constructor takes
    /// projection second. Native code reads the layout, not the parameter order, so keep the two
    /// apart when editing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct ViewData
    {
        public readonly dmat3 ViewMatrix;
        public readonly double PerspectiveDistance;
        public readonly dvec2 ClipRect;
        public readonly ProjectionType Projection;

        public ViewData(dmat3 viewMatrix, ProjectionType projection, double perspectiveDistance, dvec2 clipRect)
        {
            ViewMatrix = viewMatrix;
            PerspectiveDistance = perspectiveDistance;
            ClipRect = clipRect;
            Projection = projection;
        }
        
        public Models.ViewData Unmarshal() => new(ViewMatrix, PerspectiveDistance, ClipRect, Projection);
    }

    /// <summary>
    /// The constructor takes bool and stores Bool, relying on a conversion from bool to Bool.
    /// Unmarshal hands every field unchanged to the geolocation RawHeliodon.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct RawHeliodon
    {
        public readonly Bool IsEnabled;
        public readonly Bool UseImplicitUpAxis;
        public readonly dvec2 GeographicalCoordinates;
        public readonly dvec2 Rotation;
        public readonly DateTime TimeData;
        public readonly double PlanarNorthAngle;

        public RawHeliodon(bool isEnabled, bool useImplicitUpAxis, dvec2 geographicalCoordinates, dvec2 rotation,
            DateTime timeData, double planarNorthAngle)
        {
            IsEnabled = isEnabled;
            UseImplicitUpAxis = useImplicitUpAxis;
            GeographicalCoordinates = geographicalCoordinates;
            Rotation = rotation;
            TimeData = timeData;
            PlanarNorthAngle = planarNorthAngle;
        }
        
        public Api.Geolocation.RawHeliodon Unmarshal() => new(IsEnabled, UseImplicitUpAxis, GeographicalCoordinates, 
            Rotation, TimeData, PlanarNorthAngle);
    }

    public delegate void ViewEventCallback(in UnmanagedSpan<ViewEntry> views);
    
    /// <summary>
    /// ViewApi passes its callback here on construction and passes null on dispose.
    /// </summary>
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(SetCallback)}")]
    public static extern void SetCallback(ViewEventCallback? callback);
    
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(TryGetViewData)}")]
    public static extern Optional<ViewData> TryGetViewData(int viewId);

    /// <summary>
    /// Returns a pointer with its own cleanup rather than a value, so the caller must copy the data
    /// out before disposing the result.
    /// </summary>
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(TryGetHeliodonForView)}")]
    public static extern BoxedOptional<RawHeliodon> TryGetHeliodonForView(int viewId);

    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(CreateView)}")]
    public static extern Bool CreateView(in UnmanagedSpan<char> name, in ViewData viewData);

    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(TryRenameView)}")]
    public static extern Bool TryRenameView(int viewId, in UnmanagedSpan<char> name);

    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(TryUpdateViewCamera)}")]
    public static extern Bool TryUpdateViewCamera(int viewId, in ViewData viewData);

    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(GetPerspectiveDistance)}")]
    public static extern double GetPerspectiveDistance();
    
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(ActivateView)}")]
    public static extern void ActivateView(int viewId);
    
    /// <summary>
    /// The returned handle is the one RestoreAndDeleteView takes; ViewApi exposes this pair as
    /// GetCurrentViewState and RestoreViewState.
    /// </summary>
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(CreateCurrentView)}")]
    public static extern nint CreateCurrentView();
    
    [DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ViewApi)}_{nameof(RestoreAndDeleteView)}")]
    public static extern void RestoreAndDeleteView(nint viewHandle);
}
