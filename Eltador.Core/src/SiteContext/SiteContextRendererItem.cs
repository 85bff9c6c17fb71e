/*
 * Wraps a ModelData as a sendable instance with a new SentModel and instance id 1.
 */
using Eltador.RendererApi.DataModel;
using Eltador.WorldTransfer;

namespace Eltador.SiteContext;

internal class SiteContextRendererItem : SentModelInstance
{
	public ModelData ModelData { get; }

	public SiteContextRendererItem(ModelData modelData)
	{
		ModelData = modelData;
		base.Model = new SentModel();
		base.InstanceId = 1;
	}
}
