/*
 * Records a model sent to the renderer with its id, its usage count and its own instance-id
 * counter, so instance ids restart at 1 for each model.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldTransfer
{
    public class SentModel
    {
        public int ModelId { get; set; }
        public int UsageCount { get; set; }
        public IdManager InstanceIds { get; } = new();
    }
}
