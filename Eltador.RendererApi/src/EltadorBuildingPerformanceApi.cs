/*
 * Wraps the native building-performance calls for one API handle: creating, modifying and deleting
 * rooms, and setting a color table. Each method calls the native function on the handle's
 * instance, passes the result and the method's name to HandleResult, then returns that same result
 * to the caller.
 */
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.RendererApi
{
    internal class EltadorBuildingPerformanceApi : IEltadorBuildingPerformanceApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorBuildingPerformanceApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult CreateOrModifyRoom(uint roomId, PlaceholderTransformation transformation,
            BuildingPerformanceGeometryParams roomParams, uint performanceId)
        {
            EltadorResult result =
                _eltadorHandle.Api.Eltador_BuildingPerformanceCreateOrModifyRoom(_eltadorHandle.Instance, roomId,
                    transformation, roomParams, performanceId);
            _eltadorHandle.HandleResult(result, nameof(CreateOrModifyRoom));
            return result;
        }

        public EltadorResult DeleteRoom(uint roomId)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_BuildingPerformanceDeleteRoom(_eltadorHandle.Instance, roomId);
            _eltadorHandle.HandleResult(result, nameof(DeleteRoom));
            return result;
        }

        public EltadorResult DeleteAllRooms()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_BuildingPerformanceDeleteAllRooms(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(DeleteAllRooms));
            return result;
        }

        public EltadorResult SetColorTable(vec4[] colorTable)
        {
            // Pinning keeps the array from moving while native code reads it through the raw
            // address taken on the next line.
            var gcHandle = GCHandle.Alloc(colorTable, GCHandleType.Pinned);
            var pColorTable = Marshal.UnsafeAddrOfPinnedArrayElement(colorTable, 0);
            try
            {
                EltadorResult result =
                    _eltadorHandle.Api.Eltador_BuildingPerformanceSetColorTable(_eltadorHandle.Instance,
                        (uint)colorTable.Length, pColorTable);
                _eltadorHandle.HandleResult(result, nameof(SetColorTable));
                return result;
            }
            finally
            {
                // Runs even if the native call or HandleResult throws, so the pin is always
                // released.
                gcHandle.Free();
            }
        }
    }
}
