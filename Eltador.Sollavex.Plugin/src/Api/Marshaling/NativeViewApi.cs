/*
 * P/Invoke bindings for document views and their camera data, with mirror structs for view
 * entries, view data and heliodons. Views are addressed by integer id, and list changes arrive
 * through one registered span callback. CreateCurrentView returns an opaque IntPtr that
 * RestoreAndDeleteView takes as its argument. Each mirror struct's Unmarshal copies any char spans
 * into strings and forwards the remaining fields to the matching Models type.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeViewApi
{
    /// <summary>
    /// Every view list change comes through this single delegate as the full entry span, and its
    /// signature carries nothing about what changed.
    /// </summary>
    public delegate void ViewEventCallback(in UnmanagedSpan<ViewEntry> views);

    /// <summary>
    /// Native code keeps only a function pointer, so the managed delegate must stay referenced for
    /// as long as callbacks can arrive.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_SetCallback")]
    public static extern void SetCallback(ViewEventCallback onViewEvent);

    /// <summary>
    /// The list comes back as a BoxedValue, a pointer paired with a cleanup function pointer,
    /// rather than as a managed array.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_GetAllViews")]
    public static extern BoxedValue<UnmanagedSpan<ViewEntry>> GetAllViews();

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_CreateView")]
    public static extern void CreateView(in UnmanagedSpan<char> name, in ViewData viewData);

    /// <summary>
    /// View data comes back as a plain Optional by value, whereas the heliodon lookup below returns
    /// a BoxedOptional.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_TryGetViewData")]
    public static extern Optional<ViewData> TryGetViewData(int viewId);

    /// <summary>
    /// Rename and camera update report success as marshaling Bools, while CreateView returns
    /// nothing.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_TryRenameView")]
    public static extern Eltador.Marshaling.Bool TryRenameView(int viewId, in UnmanagedSpan<char> viewName);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_TryUpdateViewCamera")]
    public static extern Eltador.Marshaling.Bool TryUpdateViewCamera(int viewId, in ViewData viewData);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_ActivateView")]
    public static extern void ActivateView(int viewId);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_GetPerspectiveDistance")]
    public static extern double GetPerspectiveDistance();

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_TryGetHeliodonForView")]
    public static extern BoxedOptional<RawHeliodon> TryGetHeliodonForView(int viewId);

    /// <summary>
    /// IntPtr here is the same type as the nint used by IViewApi.GetCurrentViewState and
    /// RestoreViewState.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_CreateCurrentView")]
    public static extern IntPtr CreateCurrentView();

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "ViewApi_RestoreAndDeleteView")]
    public static extern void RestoreAndDeleteView(IntPtr viewHandle);

    /// <summary>
    /// Mirror of one view list entry; Unmarshal copies the name span into a string.
    /// </summary>
    public readonly struct ViewEntry
    {
        public readonly int Id;
        public readonly UnmanagedSpan<char> Name;

        public Models.ViewEntry Unmarshal()
        {
            return new Models.ViewEntry(Id, Name.GetString());
        }
    }

    /// <summary>
    /// Camera state made of a 4x3 double view matrix, a projection kind, a perspective distance and
    /// a clip rectangle packed into a dvec4; the field order is the native layout.
    /// </summary>
    public readonly struct ViewData
    {
        public readonly dmat4x3 ViewMatrix;
        public readonly Models.Projection Projection;
        public readonly double PerspectiveDistance;
        public readonly dvec4 ClipRect;

        public ViewData(dmat4x3 viewMatrix, Models.Projection projection, double perspectiveDistance, dvec4 clipRect)
        {
            ViewMatrix = viewMatrix;
            Projection = projection;
            PerspectiveDistance = perspectiveDistance;
            ClipRect = clipRect;
        }

        /// <summary>
        /// Passes every field through unchanged, because none of them is a span that would need
        /// copying.
        /// </summary>
        public Models.ViewData Unmarshal()
        {
            return new Models.ViewData(ViewMatrix, Projection, PerspectiveDistance, ClipRect);
        }
    }

    /// <summary>
    /// Raw heliodon record in native layout: three char spans for name, time and time zone, flags
    /// as marshaling Bools, IsNorth and IsEast next to latitude and longitude, and NorthAngle as a
    /// 4x4 double matrix.
    /// </summary>
    public readonly struct RawHeliodon
    {
        public readonly int Id;
        public readonly UnmanagedSpan<char> Name;
        public readonly Eltador.Marshaling.Bool IsActive;
        public readonly int Month;
        public readonly int Day;
        public readonly UnmanagedSpan<char> Time;
        public readonly Eltador.Marshaling.Bool DaylightSavings;
        public readonly double Latitude;
        public readonly Eltador.Marshaling.Bool IsNorth;
        public readonly double Longitude;
        public readonly Eltador.Marshaling.Bool IsEast;
        public readonly dmat4 NorthAngle;
        public readonly UnmanagedSpan<char> TimeZone;

        /// <summary>
        /// The thirteen arguments are assigned one to one in declaration order, and several share a
        /// type, so positional mix-ups still compile.
        /// </summary>
        public RawHeliodon(int id, UnmanagedSpan<char> name, Eltador.Marshaling.Bool isActive, int month, int day, UnmanagedSpan<char> time, 
            Eltador.Marshaling.Bool daylightSavings, double latitude, Eltador.Marshaling.Bool isNorth, double longitude, Eltador.Marshaling.Bool isEast, dmat4 northAngle, UnmanagedSpan<char> timeZone)
        {
            Id = id;
            Name = name;
            IsActive = isActive;
            Month = month;
            Day = day;
            Time = time;
            DaylightSavings = daylightSavings;
            Latitude = latitude;
            IsNorth = isNorth;
            Longitude = longitude;
            IsEast = isEast;
            NorthAngle = northAngle;
            TimeZone = timeZone;
        }

        /// <summary>
        /// Converts the three char spans to strings and forwards the other fields, including the
        /// marshaling Bools, unchanged into Models.RawHeliodon.
        /// </summary>
        public Models.RawHeliodon Unmarshal()
        {
            return new Models.RawHeliodon(Id, Name.GetString(), IsActive, Month, Day, Time.GetString(), DaylightSavings, Latitude, IsNorth, Longitude, IsEast, NorthAngle, TimeZone.GetString());
        }
    }
}
