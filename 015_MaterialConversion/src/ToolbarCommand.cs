/*
 * Pairs a tool command with the commands for its modes and records, at construction, whether there
 * are any modes.
 */
using System.Collections.Generic;
using System.Linq;

namespace MaterialConversion
{
    public sealed partial class ToolbarCommand
    {
        private readonly bool hasModes;
        private readonly ToolbarCommandMode[] modes;
        private readonly IToolCommand command;

        public ToolbarCommand(IToolCommand command, params IToolCommand[] modes) : this(command, (IEnumerable<IToolCommand>)modes)
        {
        }

        public ToolbarCommand(IToolCommand command, params ToolbarCommandMode[] modes)
        {
            this.modes = modes;
            // HasModes is fixed here from the array as passed. The array is stored without a copy,
            // and a null array makes Any throw.
            this.hasModes = this.Modes.Any();
            this.command = command;
        }

        public bool HasModes => this.hasModes;

        public ToolbarCommandMode[] Modes => this.modes;

        public IToolCommand Command => this.command;
    }
}
