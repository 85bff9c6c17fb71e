/*
 * Declares two separate events, so listeners can follow value changes apart from state changes.
 */
using System;

namespace MaterialConversion
{
	public interface IChangeNotifier
	{
		event EventHandler ValueChanged;
		event EventHandler StateChanged;
	}
}
