/*
 * StdCall callback giving the multi-view state and the active view pane id.
 */
using System.Runtime.InteropServices;

namespace MaterialConversion {
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void MultiViewStateChangedDelegate(MultiViewState state, int activeViewPaneId);
}
