/*
 * Holds the operating system name and version, the visible memory in megabytes, and the current
 * user and machine names, and formats them as labelled lines.
 */
namespace Eltador.ComputerStats
{
    public class MachineDesc
    {
        public string OsName;

        public string OsVersion;

        public ulong TotalVisibleMemorySizeMb;

        public string UserName;
        
        public string MachineName;

        public override string ToString()
        {
            var text = string.Empty;
            text += "-----------------------------------\n";
            text += "Win32_OperatingSystem instance\n";
            text += "-----------------------------------\n";
            text += "Name: " + OsName + "\n";
            text += "Version: " + OsVersion + "\n";
            // The value printed here is in megabytes, as converted by the inquirer; unset text
            // fields print as empty.
            text += string.Format("TotalVisibleMemorySize: {0}\n", TotalVisibleMemorySizeMb);
            text += "UserName: " + UserName + "\n";
            text += "MachineName: " + MachineName + "\n";
            return text;
        }
    }
}
