/*
 * Event data carrying the camera parameters that changed.
 */
using System;
using Eltador.BasicTypes;
using EltadorApi = Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer;

public class CameraParamsChangedEventArgs : EventArgs
{
	public EltadorApi.CameraParams CameraParams { get; }

	public CameraParamsChangedEventArgs(EltadorApi.CameraParams cameraParams)
	{
		CameraParams = cameraParams;
	}
}
