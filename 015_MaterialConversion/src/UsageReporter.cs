/*
 * Supplies host identity for usage reporting: a fixed product name, a version string built once
 * from the running process, a property map of both, and the process's main window handle.
 */
namespace MaterialConversion
{
    using System.Collections.Generic;
    using System.Diagnostics;

    public class UsageReporter : EnvironmentService
    {
        private readonly string _hostVersion;
        private readonly Dictionary<string, string> _propertyDictionary;

        public UsageReporter()
        {
            // Name, a hyphen, then the main module's ProductVersion; a null MainModule makes ?.
            // yield null, which interpolates as empty and leaves a trailing hyphen.
            this._hostVersion =
                $"{this.ProductName}-{Process.GetCurrentProcess().MainModule?.FileVersionInfo.ProductVersion}";
            // Must follow the _hostVersion assignment, since HostVersion reads that field and
            // would otherwise store null.
            this._propertyDictionary = new Dictionary<string, string>
                            {
                                { "Host", this.ProductName },
                                { "PlugInApplicationVersion", this.HostVersion }
                            };
        }

        /// <inheritdoc />
        public string ProductName => "Sollavex";

        /// <inheritdoc />
        public string HostVersion => this._hostVersion;

        /// <inheritdoc />
        public Dictionary<string, string> UsageReportingData
        {
            get
            {
                // The same instance is returned each time, so caller changes persist.
                return this._propertyDictionary;
            }
        }

        public nint GetMainWindowHandle()
        {
            var process = Process.GetCurrentProcess();
            // Refresh discards cached process data so MainWindowHandle is read anew; it is zero
            // without a main window.
            process.Refresh();
            return process.MainWindowHandle;
        }
    }
}
