using System;

namespace Eltador.StandaloneExport
{
    /// <summary>
    /// The .NET Framework 4 assemblies that the standalone loader is compiled against are not
    /// installed.
    /// </summary>
    public class Net40FrameworkMissingException : Exception
    {
        public Net40FrameworkMissingException()
            : base("The .NET Framework 4 reference assemblies needed to compile the standalone loader are missing.")
        {
        }
    }
}
