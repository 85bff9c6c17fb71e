/*
 * Exposes a set of names through GetNames and a Changed event.
 */
using System;

namespace App
{
public interface INamedItemSource
    {
        event EventHandler Changed;

        string[] GetNames( );
    }
}
