/*
 * A modal dialog whose RaiseAsync awaits the shared event dispatcher to raise Changed with empty
 * arguments.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class EventRaiser : ModalDialog
    {
        public EventRaiser()
        {
        }


        public event ChangedHandler Changed;


        public async Task RaiseAsync()
        {
            await EventDispatcher.InvokeAsync(Changed, this, EventArgs.Empty);
        }
    }
}
