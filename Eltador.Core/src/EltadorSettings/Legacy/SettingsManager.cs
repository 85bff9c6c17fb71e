namespace Eltador.EltadorSettings.Legacy
{
    /// <summary>
    /// Names of the legacy settings manager, whose XML settings files <see cref="FileSystemSettingsProvider"/> imports.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// The data contract namespace of the legacy <see cref="SettingsData"/>.
        /// </summary>
        public const string Namespace = "http://schemas.datacontract.org/2004/07/Eltador.SettingsManager";
    }
}
