/*
 * Holds one processor's name, maker, maximum clock speed and core count, and formats them as a
 * block of labelled lines.
 */
namespace Eltador.ComputerStats
{
    public class CpuDesc
    {
        public string Manufacturer;

        public uint MaxClockSpeed;

        public string Name;

        public uint NumberOfCores;

        public override string ToString()
        {
            var text = string.Empty;
            text += "-----------------------------------\n";
            text += "Win32_Processor instance\n";
            text += "-----------------------------------\n";
            text += "Name: " + Name + "\n";
            // Clock speed and core count print as 0 when the provider had no value, because the
            // inquirer stores 0 for missing data.
            text += string.Format("MaxClockSpeed: {0}\n", MaxClockSpeed);
            text += string.Format("NumberOfCores: {0}\n", NumberOfCores);
            text += "Manufacturer: " + Manufacturer + "\n";
            return text;
        }
    }
}
