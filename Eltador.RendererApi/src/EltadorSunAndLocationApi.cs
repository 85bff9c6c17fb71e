/*
 * Sets date, time, location and sun direction on one renderer instance. Some values go through
 * dedicated native setters, while others are sent as console commands with invariant-culture
 * numbers. Results are reported through HandleResult using the native function name as a literal
 * label. The date-change subscription wraps the pinned-delegate handle in the returned
 * IDisposable.
 */
namespace Eltador.RendererApi
{
    using System;
    using System.Globalization;
    using System.Linq;
    using static EltadorAPI;

    internal class EltadorSunAndLocationApi : IEltadorSunAndLocationApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorSunAndLocationApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult GetDate(out TimeData date)
        {
            var r = _eltadorHandle.Api.Eltador_GetDate(_eltadorHandle.Instance, out date);
            _eltadorHandle.HandleResult(r, "Eltador_GetDate");
            return r;
        }

        public EltadorResult SetDateAndTime(DateTime dateTime)
        {
            var eltadorApi = _eltadorHandle.Api;
            var instance = _eltadorHandle.Instance;

            // The time of day is sent as fractional hours; for example, 14:30:00 becomes 14.5f.
            // The date is sent as separate day, month and year values.
            var r = eltadorApi.Eltador_SetDate(instance, dateTime.Day, dateTime.Month,
                dateTime.Year, (float)dateTime.TimeOfDay.TotalHours);
            _eltadorHandle.HandleResult(r, "Eltador_SetDate");
            return r;
        }

        public EltadorResult SetProjectLocation(ProjectLocation location)
        {
            var api = _eltadorHandle.Api;
            var instance = _eltadorHandle.Instance;
            // Formatting with the invariant culture makes the decimal separator always a dot, so a
            // latitude of 48.137 is sent as "g_latitude 48.137" regardless of the machine's
            // locale.
            var r = api.Eltador_ExecuteConsoleCommand(instance, "g_latitude " + location.Latitude.ToString(CultureInfo.InvariantCulture), false);
            _eltadorHandle.HandleResult(r, "Eltador_ExecuteConsoleCommand");
            r = api.Eltador_ExecuteConsoleCommand(instance, "g_longitude " + location.Longitude.ToString(CultureInfo.InvariantCulture), false);
            _eltadorHandle.HandleResult(r, "Eltador_ExecuteConsoleCommand");
            // The four calls run in order whatever the earlier results were. Because r is
            // overwritten each time, the returned code is that of Eltador_SetTimeZone.
            r = api.Eltador_SetNorthAngleOffset(instance, (float)location.NorthAngle);
            _eltadorHandle.HandleResult(r, "Eltador_SetNorthAngleOffset");
            r = api.Eltador_SetTimeZone(instance, (float)location.TimeZone);
            _eltadorHandle.HandleResult(r, "Eltador_SetTimeZone");
            return r;
        }

        public EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition sunPosition)
        {
            var api = _eltadorHandle.Api;
            var instance = _eltadorHandle.Instance;
            // The sun vector is derived from the explicit position together with the location's
            // north angle, so the same sun position gives a different vector when the north angle
            // changes.
            var sunVec = sunPosition.ToSunVector(location.NorthAngle);
            // Each component is written with six decimals and joined by spaces; for example, (0.5,
            // -0.25, 0.8) becomes "0.500000 -0.250000 0.800000".
            var sunVecStr = string.Join(" ", sunVec.Select((x) => x.ToString("0.000000", CultureInfo.InvariantCulture)));
            var r = api.Eltador_ExecuteConsoleCommand(instance, "g_sunVec " + sunVecStr, false);
            _eltadorHandle.HandleResult(r, "Eltador_ExecuteConsoleCommand");
            return r;
        }

        public EltadorResult SetFullDate(in TimeData date)
        {
            var r = _eltadorHandle.Api.Eltador_SetFullDate(_eltadorHandle.Instance, date);
            _eltadorHandle.HandleResult(r, "Eltador_SetFullDate");
            return r;
        }

        public EltadorResult SubscribeToDateParamsChanged(EltadorCallbackDateParamsChange onDateParamsChanged, out IDisposable subscriptionContext)
        {
            // Here the delegate returned by MakePinnedDelegate is the one registered with the
            // native side, and its handle goes to the caller as subscriptionContext.
            var func = onDateParamsChanged.MakePinnedDelegate(out var handle);
            subscriptionContext = new CallbackHandleWrapper(handle);
            var r = _eltadorHandle.Api.Eltador_SetDateParamsChangedCallback(_eltadorHandle.Instance, func);
            _eltadorHandle.HandleResult(r, nameof(SubscribeToDateParamsChanged));
            return r;
        }

        /// <summary>
        /// Calls made through IEltadorSunAndLocationApi are forwarded to the public SetFullDate.
        /// </summary>
        EltadorResult IEltadorSunAndLocationApi.SetFullDate(in EltadorAPI.TimeData date)
        {
            return SetFullDate(date);
        }
    }
}
