using System;

namespace Eltador.FileSystem
{
    public static class ProcessPath
    {
        public static string Get()
        {
            // Returns the path of the executable that started the current process.
            return Environment.ProcessPath!;
        }
    }
}
