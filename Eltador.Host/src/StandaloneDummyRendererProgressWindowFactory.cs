/*
 * A progress window factory that does nothing. Blocking and showing progress are no-ops,
 * BlockCadAsync returns an already completed task, and CadUnblocked is never raised here.
 */
using System;
using System.Threading.Tasks;
using Eltador.Gui;
using Eltador.Gui.Progress;

namespace Eltador.Host
{
    public class StandaloneDummyRendererProgressWindowFactory : IRendererProgressWindowFactory
    {
        public event EventHandler CadUnblocked;
        public void BlockCad(IProgressInfo progressInfo)
        {
        }

        public Task BlockCadAsync(IProgressInfo progressInfo)
        {
            return Task.FromResult(0);
        }

        public void ShowProgress(IProgressInfo progressInfo)
        {
        }
    }
}
