/*
 * On/off state passed to MultiViewStateChangedDelegate; Disabled is the zero default.
 */
namespace MaterialConversion {
    public enum MultiViewState {
        Disabled,
        Enabled,
    }
}
