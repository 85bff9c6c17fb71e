using System;
using System.IO;

namespace Eltador.FileSystem
{
    public static class TempPath
    {
        public static string GetTempPath()
        {
            // Picks a temp directory from the user-level TMP, then TEMP, then USERPROFILE
            // variables, and finally the runtime's temp path. The first non-null value wins.
            return Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User)
                   ?? Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User)
                   ?? Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.User)
                   ?? Path.GetTempPath();
        }
    }
}
