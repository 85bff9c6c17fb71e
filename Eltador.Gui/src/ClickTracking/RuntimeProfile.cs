/*
 * Serializable record of the .NET runtime details gathered at startup: the framework release, the
 * core library's informational version and the CLR version, all as strings with private setters.
 */
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    [DataContract]
    public class RuntimeProfile
    {
        /// <summary>
        /// Values are stored exactly as passed, without validation.
        /// </summary>
        public RuntimeProfile(string net4Framework, string systemObjectAssemblyVersion, string net4ClrVersion)
        {
            Net4Framework = net4Framework;
            SystemObjectAssemblyVersion = systemObjectAssemblyVersion;
            Net4ClrVersion = net4ClrVersion;
        }

        [DataMember]
        public string Net4Framework { get; private set; }

        [DataMember]
        public string SystemObjectAssemblyVersion { get; private set; }

        [DataMember]
        public string Net4ClrVersion { get; private set; }
    }
}
