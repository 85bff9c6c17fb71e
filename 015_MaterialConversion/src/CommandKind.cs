/*
 * Kinds of tool command read through IToolCommand.CommandType; Button is the zero default.
 */
namespace MaterialConversion {
    public enum CommandKind {
        Button,
        Toggle,
        Group
    }
}
