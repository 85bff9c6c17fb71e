/*
 * Serializable startup action carrying one snapshot of product, host, OS, language, hardware,
 * OpenGL, GPU feature and runtime details. It also records whether personalized usage data may be
 * sent. Values are set once in the constructor and exposed through private setters, so outside
 * code can read but not reassign them, and ActionType always reports Startup.
 */
using Eltador.ClickTracking;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Eltador.Gui.ClickTracking
{
    [DataContract]
    public class StartupUserAction : UserAction
    {
        /// <summary>
        /// Parameters are stored as passed, without validation: openGlProfile may be null, and the
        /// lists are kept by reference, so later changes to them show through this action.
        /// </summary>
        public StartupUserAction(string eltadorVerison,
                                 string osName,
                                 string osVersion,
                                 string hostApplicationName,
                                 string hostApplicationVersion,
                                 string language,
                                 List<CpuProfile> cpuProfiles,
                                 ulong ram,
                                 List<GpuProfile> gpuProfiles,
                                 OpenGlProfile openGlProfile,
                                 GpuFeatures gpuFeatures,
                                 bool sendPersonalizedUsageData,
                                 RuntimeProfile runtimeProfile)
        {
            EltadorVerison = eltadorVerison;
            OsName = osName;
            OsVersion = osVersion;
            HostApplicationName = hostApplicationName;
            HostApplicationVersion = hostApplicationVersion;
            Language = language;
            CpuProfiles = cpuProfiles;
            Ram = ram;
            GpuProfiles = gpuProfiles;
            OpenGlProfile = openGlProfile;
            GpuFeatures = gpuFeatures;
            SendPersonalizedUsageData = sendPersonalizedUsageData;
            RuntimeProfile = runtimeProfile;
        }

        /// <summary>
        /// Not marked as a data member, so the data contract serializer leaves it out of the
        /// serialized form.
        /// </summary>
        public override UserActionType ActionType => UserActionType.Startup;

        [DataMember]
        public string EltadorVerison { get; private set; }

        [DataMember]
        public string OsName { get; private set; }

        [DataMember]
        public string OsVersion { get; private set; }

        [DataMember]
        public string HostApplicationName { get; private set; }

        [DataMember]
        public string HostApplicationVersion { get; private set; }

        [DataMember]
        public string Language { get; private set; }

        [DataMember]
        public List<CpuProfile> CpuProfiles { get; private set; }

        /// <summary>
        /// Total visible memory in megabytes, as StartupActionCreator passes it.
        /// </summary>
        [DataMember]
        public ulong Ram { get; private set; }

        [DataMember]
        public List<GpuProfile> GpuProfiles { get; private set; }

        /// <summary>
        /// Null when no default OpenGL device was found.
        /// </summary>
        [DataMember]
        public OpenGlProfile OpenGlProfile { get; private set; }

        [DataMember]
        public GpuFeatures GpuFeatures { get; private set; }

        [DataMember]
        public bool SendPersonalizedUsageData { get; private set; }

        [DataMember]
        public RuntimeProfile RuntimeProfile { get; private set; }
    }
}
