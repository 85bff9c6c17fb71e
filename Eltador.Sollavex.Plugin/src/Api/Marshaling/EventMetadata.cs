/*
 * Carries progress counts for an event across interop: the total number of operations and how many
 * are completed, both as unsigned 64-bit values.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct EventMetadata
    {
        public readonly ulong TotalOperations;
        public readonly ulong CompletedOperations;

        public EventMetadata(ulong totalOperations, ulong completedOperations)
        {
            TotalOperations = totalOperations;
            CompletedOperations = completedOperations;
        }
    }
}
