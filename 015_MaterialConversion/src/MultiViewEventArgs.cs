/*
 * Immutable event data carrying the multi-view state and the active view pane id, both set once in
 * the constructor.
 */
using System;

namespace MaterialConversion;

public class MultiViewEventArgs : EventArgs
{
	private readonly MultiViewState multiViewState;

	private readonly int activeViewPaneId;

	public MultiViewState MultiViewState => multiViewState;

	public int ActiveViewPaneId => activeViewPaneId;

	public MultiViewEventArgs(MultiViewState multiViewState, int activeViewPaneId)
	{
		this.multiViewState = multiViewState;
		this.activeViewPaneId = activeViewPaneId;
	}
}
