/*
 * Serializable enum of two channel element types; the explicit values keep their stored numbers
 * fixed.
 */
using System;

namespace Eltador.Sollavex.Plugin.Models
{
	[Serializable]
	public enum ChannelDataType
	{
		BYTE = 0,
		FLOAT = 1
	}
}
