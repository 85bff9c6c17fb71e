/*
 * Tags an object with optional proxy data for interop and turns the tag into a render-queue proxy
 * model.
 */
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct ObjectProxyData
    {
        public readonly ObjectProxyDataType DataType;
        public readonly Eltador.Marshaling.Bool AutoRotateBillboard;

        public ObjectProxyData(
            ObjectProxyDataType dataType,
            bool autoRotateBillboard = default)
        {
            DataType = dataType;
            AutoRotateBillboard = autoRotateBillboard;
        }

        /// <summary>
        /// SiteModel and Billboard map to their own models, and only Billboard reads
        /// AutoRotateBillboard; any other type gives null, so the object has no proxy data.
        /// </summary>
        public RenderQueue.Models.ObjectProxyData? Unmarshal() => DataType switch
        {
            ObjectProxyDataType.SiteModel => new SiteModel(),
            ObjectProxyDataType.Billboard => new BillBoard
            {
                AutoRotate = AutoRotateBillboard
            },
            _ => null
        };
    }
}
