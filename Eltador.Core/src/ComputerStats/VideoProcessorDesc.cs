/*
 * Holds one video adapter's vendor, description, processor, driver date and version, and memory
 * size, all set only at creation, and formats them as labelled lines.
 */
namespace Eltador.ComputerStats
{
    public class VideoProcessorDesc
    {
        public string AdapterCompatibility { get; init; }

        public ulong AdapterRam { get; init; }

        public string Description { get; init; }

        public string DriverDate { get; init; }

        public string DriverVersion { get; init; }

        public string VideoProcessor { get; init; }

        public override string ToString()
        {
            var text = string.Empty;
            text += "-----------------------------------\n";
            text += "Win32_VideoController instance\n";
            text += "-----------------------------------\n";
            text += "AdapterCompatibility: " + AdapterCompatibility + "\n";
            text += "Description: " + Description + "\n";
            text += "VideoProcessor: " + VideoProcessor + "\n";
            // Memory is held in bytes and shown in whole megabytes by dividing by 1024 * 1024, so
            // 4294967296 bytes show as 4096 MB and any remainder is dropped.
            text += string.Format("AdapterRAM: {0} MB\n", AdapterRam / 1048576);
            text += "DriverDate: " + DriverDate + "\n";
            text += "DriverVersion: " + DriverVersion + "\n";
            return text;
        }
    }
}
