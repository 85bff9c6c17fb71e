/*
 * Event data carrying changed date and time parameters.
 */
using System;
using EltadorApi = Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer;

public class DateParamsChangedEventArgs : EventArgs
{
	public EltadorApi.TimeData DateParams { get; }

	public DateParamsChangedEventArgs(EltadorApi.TimeData dateParams)
	{
		DateParams = dateParams;
	}
}
