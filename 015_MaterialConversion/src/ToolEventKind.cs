/*
 * Kinds of tool event, from Created to Removed; Created is the zero default.
 */
namespace MaterialConversion {
    public enum ToolEventKind {
        Created,
        Changed,
        Selected,
        Hovered,
        Cancelled,
        Finished,
        Removed
    }
}
