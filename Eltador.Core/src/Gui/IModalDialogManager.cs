/*
 * Declares one method returning an IDisposable, suited to a using block.
 */
using System;

namespace Eltador.Gui
{
    public interface IModalDialogManager
    {
        IDisposable AllowModalDialog();
    }
}
