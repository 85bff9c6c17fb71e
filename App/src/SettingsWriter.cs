namespace App
{
    /// <summary>
    /// Writes the selected source kind and its value to a settings store.
    /// </summary>
    public class SettingsWriter
    {
        /// <summary>
        /// The store the settings are written to.
        /// </summary>
        private readonly ISettingsStore store;

        /// <summary>
        /// The currently selected source kind.
        /// </summary>
        private SourceKind kind;

        /// <summary>
        /// The value used for <see cref="SourceKind.Primary"/>.
        /// </summary>
        private string primaryValue = "";

        /// <summary>
        /// The value used for <see cref="SourceKind.Secondary"/>.
        /// </summary>
        private string secondaryValue = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsWriter" /> class.
        /// </summary>
        /// <param name="store">The store the settings are written to.</param>
        public SettingsWriter(ISettingsStore store)
        {
            // Both source values start as empty strings and kind starts at the default value zero,
            // which matches neither Primary nor Secondary.
            this.store = store;
        }

        /// <summary>
        /// The kinds of sources that can be selected.
        /// </summary>
        public enum SourceKind
        {
            /// <summary>
            /// Explicit values start at one, so an unset kind (zero) is distinguishable from both
            /// members.
            /// </summary>
            Primary = 1,
            Secondary = 2,
        }

        /// <summary>
        /// Sets the value used for the primary source and writes it if that source is selected.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetPrimaryValue(string value)
        {
            // The value is always stored, but reaches the store only when Primary is currently
            // selected.
            this.primaryValue = value;
            this.WriteValue();
        }

        /// <summary>
        /// Sets the value used for the secondary source and writes it if that source is selected.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetSecondaryValue(string value)
        {
            this.secondaryValue = value;
            this.WriteValue();
        }

        /// <summary>
        /// Selects the source kind and writes it to the store.
        /// </summary>
        /// <param name="newKind">The source kind to select.</param>
        public void SetKind(SourceKind newKind)
        {
            this.kind = newKind;
            // Any kind other than Primary, including an undefined enum value, is written as the
            // secondary text.
            var kindText = this.kind == SourceKind.Primary ? EmbeddedStrings.GetString(7378) : EmbeddedStrings.GetString(7375);
            // The kind is written twice, once as a plain value and once under a named section, so
            // both locations stay in step.
            this.store.SetValue(EmbeddedStrings.GetString(7381), kindText);
            this.store.SetSectionValue(EmbeddedStrings.GetString(7408), EmbeddedStrings.GetString(7381), kindText);
            this.WriteValue();
        }

        /// <summary>
        /// Writes the value belonging to the selected source kind.
        /// </summary>
        private void WriteValue()
        {
            // Until SetKind has been called, kind is zero and neither branch runs, so set values
            // are held but not written.
            if (this.kind == SourceKind.Primary)
            {
                this.store.SetValue(EmbeddedStrings.GetString(7431), this.primaryValue);
                this.store.SetSectionValue(EmbeddedStrings.GetString(7408), EmbeddedStrings.GetString(7431), this.primaryValue);
            }

            // SetKind calls this method, so switching kind rewrites the value stored for the newly
            // selected source.
            if (this.kind == SourceKind.Secondary)
            {
                this.store.SetValue(EmbeddedStrings.GetString(7431), this.secondaryValue);
                this.store.SetSectionValue(EmbeddedStrings.GetString(7408), EmbeddedStrings.GetString(7431), this.secondaryValue);
            }
        }
    }
}
