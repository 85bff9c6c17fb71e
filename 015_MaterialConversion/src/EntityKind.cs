/*
 * Entity categories; Unset comes first, so it is the zero default.
 */
namespace MaterialConversion {
    public enum EntityKind {
        Unset,
        Layer,
        Group,
        Symbol,
        Dimension,
        Text,
        Hatch,
        Image
    }
}
