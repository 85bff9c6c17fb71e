/*
 * Holds a query group's id, name, count and active flag, set once through init accessors.
 */
namespace Eltador.Gui.Assets
{
    public class QueryGroupSnapshot
    {
        public const int InvalidCount = -1;

        public System.Guid Id { get; init; }
        public string Name { get; init; }
        public int Count { get; init; }
        public bool IsActive { get; init; }
    }
}
