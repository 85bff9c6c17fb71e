/*
 * SelectTool passes a tool id and name to ToolChanged subscribers, wrapped in
 * ToolChangedEventArgs; the class keeps no record of the current tool.
 */
namespace LightEditing
{
    using System;

    public class ToolSwitcher : ToolBase
    {
        /// <summary>
        /// This is a public delegate field, not an event, so outside code can also assign it with =
        /// or invoke it directly.
        /// </summary>
        public EventHandler<ToolChangedEventArgs> ToolChanged;

        public void SelectTool(int toolId, string toolName)
        {
            EventHandler<ToolChangedEventArgs> e = ToolChanged;
            // Values are forwarded unchecked, so a null name reaches handlers.
            e?.Invoke(this, new ToolChangedEventArgs(toolId, toolName));
        }

        public class ToolChangedEventArgs : EventArgs
        {
            private readonly int toolId;
            private readonly string toolName;

            public ToolChangedEventArgs(int toolId, string toolName)
            {
                this.toolId = toolId;
                this.toolName = toolName;
            }

            public int ToolId => toolId;

            public string ToolName => toolName;
        }
    }
}
