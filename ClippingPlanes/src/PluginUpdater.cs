using System;
using System.IO;
using System.Text;
using Rhino;
using Rhino.PlugIns;

namespace ClippingPlanes
{
    /// <summary>
    /// Detects version changes of the plug-in and removes stale cached files.
    /// </summary>
    public class PluginUpdater
    {
        private readonly IPluginPaths m_pluginPaths;

        private readonly PlugIn m_plugIn;

        private readonly RhinoInfoBase m_rhinoInfo;

        /// <summary>Initializes a new instance of the <see cref="PluginUpdater"/> class</summary>
        public PluginUpdater(IPluginPaths pluginPaths, RhinoInfoBase rhinoInfo, PlugIn plugIn)
        {
            m_pluginPaths = pluginPaths;
            m_rhinoInfo = rhinoInfo;
            m_plugIn = plugIn;
        }

        /// <summary>Removes the cached plug-in file if a reload is necessary</summary>
        public void Execute()
        {
            // The stored version is replaced with the latest one here, even when no reload
            // follows.
            ReadVersions(out string currentVersion, out string latestVersion);
            if (IsReloadRequired(currentVersion, latestVersion))
            {
                DeleteCachedFile();
            }
        }

        /// <summary>
        /// Reads the version stored in the plug-in settings and replaces it
        /// with the latest version.
        /// </summary>
        private void ReadVersions(out string currentVersion, out string latestVersion)
        {
            latestVersion = m_rhinoInfo.GetAssemblyVersion();
            // Read before the overwrite on the next line, so the value is the one saved by the
            // previous load. A missing setting yields null.
            currentVersion = m_plugIn.Settings.GetString(Strings.ReadString(2509), null);
            // Storing the latest version now means the next load compares against this run's
            // version.
            m_plugIn.Settings.SetString(Strings.ReadString(2509), latestVersion);
        }

        /// <summary>
        /// Checks if a reload is necessary. Indicated by version mismatch. 
        /// </summary>
        /// <returns>result of the check</returns>
        private bool IsReloadRequired(string currentVersion, string latestVersion)
        {
            // Development mode skips the version comparison entirely. The result depends only on
            // file timestamps.
            if (Flags.IsDevelopmentMode)
            {
                return UpdateDevelopmentAssembly();
            }

            if (string.IsNullOrEmpty(currentVersion))
            {
                // No version exists when plugin was loaded.
                // Just trust that plugin is up to date when it is loaded.
                return false;
            }

            // Reload if the stored version is not the same as the latest version.
            return !StringComparer.OrdinalIgnoreCase.Equals(currentVersion, latestVersion);
        }

        private bool UpdateDevelopmentAssembly()
        {
            var sourcePath = Path.Combine(m_pluginPaths.RootPath, Strings.ReadString(2536), Strings.ReadString(2555));
            var targetPath = Path.Combine(m_pluginPaths.PathToBinaries, m_plugIn.Assembly.GetName().Name + Strings.ReadString(2604));
            // The source timestamp is taken before any copy and reused for the cached-file
            // comparison.
            var sourceWriteTime = new FileInfo(sourcePath).LastWriteTimeUtc;
            if (File.Exists(targetPath))
            {
                var targetWriteTime = new FileInfo(targetPath).LastWriteTimeUtc;
                // Copy only when the source is newer. The overwrite flag replaces the existing
                // target.
                if (sourceWriteTime > targetWriteTime)
                {
                    File.Copy(sourcePath, targetPath, true);
                }
            }
            else
            {
                // With no target present, a plain copy is enough.
                File.Copy(sourcePath, targetPath);
            }

            var cachedFilePath = GetCachedFilePath();
            if (File.Exists(cachedFilePath))
            {
                var cachedWriteTime = new FileInfo(cachedFilePath).LastWriteTimeUtc;
                // A reload is needed only when the source is newer than the cached file. Without a
                // cached file, nothing is reloaded.
                return sourceWriteTime > cachedWriteTime;
            }

            return false;
        }

        /// <summary>
        /// Deletes the cached plug-in file in app data (see <see cref="GetCachedFilePath"/>)
        /// </summary>
        private void DeleteCachedFile()
        {
            var cachedFilePath = GetCachedFilePath();
            if (File.Exists(cachedFilePath))
            {
                // Deletion failures are swallowed, so Execute does not throw because of a locked
                // or removed file.
                try
                {
                    File.Delete(cachedFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates the path of the cached plug-in file depending on the running Rhino version.
        /// </summary>
        private string GetCachedFilePath()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            builder.Append(Strings.ReadString(2613));
            
            // The path layout differs per host major version. Only versions 5 and 6 are handled;
            // any other version throws, and the exception reaches Execute's caller.
            switch (RhinoApp.Version.Major)
            {
                case 5:
                    builder.Append(Strings.ReadString(2650));
                    builder.AppendFormat(Strings.ReadString(2679), m_plugIn.Name, m_plugIn.Id);
                    builder.Append(Strings.ReadString(2698));
                    builder.AppendFormat(Strings.ReadString(2719), m_plugIn.Assembly.GetName().Name);
                    break;
                case 6:
                    builder.Append(Strings.ReadString(2734));
                    builder.AppendFormat(Strings.ReadString(2719), m_plugIn.Assembly.GetName().Name);
                    break;
                default: throw new Exception(string.Format(Strings.ReadString(2769), RhinoApp.Version));
            }

            return builder.ToString();
        }
    }
}
