/*
 * Pairs a tool command with an index supplied by the caller. Both are stored as passed and never
 * change afterwards.
 */
using System;

namespace MaterialConversion
{
    public sealed class ToolbarCommandMode
    {
        private readonly Int32 index;
        private readonly IToolCommand command;

        public ToolbarCommandMode(Int32 index, IToolCommand command)
        {
            this.index = index;
            this.command = command;
        }

        public Int32 Index => this.index;

        public IToolCommand Command => this.command;
    }
}
