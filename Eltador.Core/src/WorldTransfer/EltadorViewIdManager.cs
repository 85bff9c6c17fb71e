/*
 * Keeps one independent id counter per entity kind, so models, materials, placeholders, lights and
 * sounds each number from 1 on their own.
 */
namespace Eltador.WorldTransfer
{
    public class EltadorViewIdManager
    {
        public IdManager ModelIds { get; } = new();
        public IdManager MaterialIds { get; } = new();
        public IdManager PlaceholderIds { get; } = new();
        public IdManager LightIds { get; } = new();
        public IdManager SoundIds { get; } = new();
    }
}
