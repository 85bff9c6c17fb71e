using GlmSharp;
using System;
using System.Linq;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Describes a loose assembly of Rooms, that form together one or more building performances
    /// </summary>
    /// <remarks>
    /// Anything that provides a "Building Performance" or a "Performance Index" uses these concepts
    /// for visualizing the performance. <see cref="Reference.pdf">the reference</see> for further details.
    /// </remarks>
    public interface IEltadorBuildingPerformanceApi
	{
        /// <summary>
        /// Create a new room or updates the underlying geometry of the room with the given id.
        /// </summary>
        /// <remarks>
        /// The specified vertex buffer must be immutable as long as it is visible for <see cref="Eltador.RendererApi" />.
        /// </remarks>
        /// <param name="roomId">The room identifier.</param>
        /// <param name="transformation">Object-to-world transformation.</param>
        /// <param name="roomParams">The room geometry and shading parameters.</param>
        /// <param name="performanceId">For each collection of rooms with the same performance ID, a color table must be supplied (see <see cref="SetColorTable"/>).</param>
        /// <see cref="BuildingPerformanceGeometryParams">
        /// <see cref="Reference.pdf">the reference</see> for more details
        /// </see>
		EltadorResult CreateOrModifyRoom(UInt32 roomId, PlaceholderTransformation transformation, BuildingPerformanceGeometryParams roomParams, UInt32 performanceId);

        /// <summary>
        /// Deletes the room that corresponds to the specified id
        /// </summary>
		EltadorResult DeleteRoom(UInt32 roomId);

        /// <summary>
        /// Notifies EltadorAPI about the discard of all rooms
        /// </summary>
		EltadorResult DeleteAllRooms();

        /// <summary>
        /// Provide information regarding the coloring of a building performance geometry.
        /// </summary>
        /// <remarks>
        /// Each <see cref="BuildingPerformanceGeometryParams.IndexBuffer"/>/<see cref="BuildingPerformanceGeometryParams.VertexBuffer"/> pair added to <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/>
        /// will be colored using the supplied color table. Originally invisible and unsupported geometry is made visible.
        /// Color tables and performance IDs are indirectly but unambiguously linked to <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/>/<see cref="BuildingPerformanceGeometryParams.VertexBuffer"/>.
        /// The color index referenced by vertex 0 of that vertex buffer must be interpreted as the index into this function's colorTable parameter.
        /// As long as <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/> contain a performanceId referencing this color table, they will be colored using this color table.
        /// If invisible but usable vertex buffers are supplied in <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/> but no color table is supplied for their performance ID,
        /// <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/> will return <see cref="EltadorException.ELTADOR_ERROR_FAILURE"/> - such vertex buffers will <b>not</b> be present in the scene.
        /// <see cref="IEltadorBuildingPerformanceApi.CreateOrModifyRoom(uint, PlaceholderTransformation, BuildingPerformanceGeometryParams, uint)"/> with different IDs may reference the same color table or point to
        /// different color tables.
        /// Color indices outside the range of supplied values will be treated as transparent. All "transparent" vertices from that vertex buffer must be referenced to such a color index.
        /// If a different color table for a specific performance ID than the currently given (such that would be selected by the given vertex buffer) is to be used, the clients must update the vertex buffer or supply a
        /// different one to achieve this effect.
        /// </remarks>
        /// <param name="colorTable"><see cref="PerformanceLegend"/> for more information about color tables</param>
		EltadorResult SetColorTable(vec4[] colorTable);
	}
}
