/*
 * Supplies blocking-operation windows through the CadProgressWindowFactory base, which receives
 * every other dependency unchanged. The base class's InjectedFactory is overridden so that
 * whatever window creation the base performs through it produces BlockingOperationWindow
 * instances.
 */
using System;

using Eltador.Cad;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Progress;

public class BlockingOperationWindowFactory(
    Func<BlockingOperationWindow> blockingOperationWindowFactory,
    IWindowService windowService,
    MainWindowManager mainWindowManager,
    ICadConfiguration cadConfiguration,
    IHostBlockedState hostBlockedState,
    ILogger logger)
    : CadProgressWindowFactory(windowService, mainWindowManager, cadConfiguration, hostBlockedState, logger)
{
    /// <summary>
    /// The getter returns the constructor-supplied factory (Func's covariance lets it stand as
    /// Func&lt;ProgressWindow&gt;), and the setter discards any assignment, so the factory cannot
    /// be replaced.
    /// </summary>
    public override Func<ProgressWindow> InjectedFactory
    {
        get => _blockingOperationWindowFactory;
        set { }
    }
    private readonly Func<BlockingOperationWindow> _blockingOperationWindowFactory = blockingOperationWindowFactory;
}
