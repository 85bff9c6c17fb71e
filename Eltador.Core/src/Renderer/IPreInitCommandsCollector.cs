/*
 * Returns a List of strings, which callers can modify.
 */
using System.Collections.Generic;

namespace Eltador.Renderer
{
    public interface IPreInitCommandsCollector
    {
        List<string> CollectPreInitCommands();
    }
}
