namespace App
{
    /// <summary>
    /// Holds the information needed to create a ribbon push button.
    /// </summary>
    public struct ButtonInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonInfo" /> struct.
        /// </summary>
        /// <param name="name">The internal command name.</param>
        public ButtonInfo(string name)
            : this()
        {
            // The chained this() clears all auto-properties first, as a struct constructor must
            // assign every field before use.
            this.Name = name;
            // Strings start empty rather than null, so a ButtonInfo built only from a name can be
            // handed straight to the button APIs.
            this.Text = string.Empty;
            this.ToolTip = string.Empty;
            this.IconName = string.Empty;
        }

        /// <summary>
        /// Gets or sets the internal command name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name displayed on the user interface.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Gets or sets the icon file name.
        /// </summary>
        public string IconName { get; set; }
    }
}
