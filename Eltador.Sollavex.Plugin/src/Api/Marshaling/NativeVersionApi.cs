/*
 * Binds one native call that returns the version by value as five ints, which Unmarshal converts
 * into the model type.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeVersionApi
{
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "VersionApi_GetVersion")]
    public static extern SollavexVersion GetVersion();

    /// <summary>
    /// Sequential layout makes the field order of sdk, year, major, minor and build number the
    /// order native code fills, so reordering the fields changes which number lands where.
    /// </summary>
    public readonly struct SollavexVersion
    {
        public readonly int Sdk;
        public readonly int Year;
        public readonly int Major;
        public readonly int Minor;
        public readonly int BuildNumber;

        public SollavexVersion(int sdk, int year, int major, int minor, int buildNumber)
        {
            Sdk = sdk;
            Year = year;
            Major = major;
            Minor = minor;
            BuildNumber = buildNumber;
        }

        /// <summary>
        /// Passes the five ints to the model constructor unchanged and in the same order.
        /// </summary>
        public Models.SollavexVersion Unmarshal()
        {
            return new Models.SollavexVersion(Sdk, Year, Major, Minor, BuildNumber);
        }
    }
}
