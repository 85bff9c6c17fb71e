using System.IO;
using System.Reflection;
using Eltador.ComputerStats;
using Eltador.Gui.Renderer;
using Eltador.Gui;
using Eltador.Registry;
using Eltador.Renderer;
using Eltador.RendererApi;
using Xunit;

namespace Eltador.Standalone.ErrorHandler.Tests;

/// <summary>
/// The decision the error handler's exit code is made of (1: close the renderer, 0: keep it running).
/// 022 names no error state but NONE; the renderer sends others as numbers (the feedback form shows e.g. -3).
/// </summary>
public class ErrorHandlerTests
{
    private static readonly ErrorStateType RendererError = (ErrorStateType)(-3);

    private readonly List<string> _asked = new();
    private readonly List<Action> _posted = new();

    /// <param name="pick">the link the user clicks in the error dialog (0 close, 1 keep running, 2 always ignore); null: none</param>
    private EltadorErrorHandler Create(int? pick)
    {
        var logger = new EmptyLogger();
        // Program.Main hands in the machine's registry; here one whose display class key is missing (no adapter memory).
        var registry = Fake<IRegistryProvider>.Of((_, _) => Fake<IRegistryKey>.Of((_, _) => false));
        var stats = new ComputerStatsInquirer(new RegistryInquirer(registry), null, logger, new SystemInformationProvider(logger));
        return new EltadorErrorHandler(stats, Fake<IModalDialogManager>.Of((m, a) => new MemoryStream()), new ErrorHandlerConfiguration(), null, logger)
        {
            InteractionProvider = Fake<IInteractionProvider>.Of((m, a) =>
            {
                _asked.Add((string)a[1]);
                if (pick != null) ((Tuple<string, string, Action>[])a[2])[pick.Value].Item3();
                return null;
            }),
            // The dialog runs in place; the feedback window is only posted (WaitForFeedback is off).
            UiDispatcher = Fake<IEltadorUiDispatcher>.Of((m, a) =>
            {
                if (m.Name == nameof(IEltadorUiDispatcher.Post)) _posted.Add((Action)a[0]);
                else ((Action)a[0])();
                return null;
            })
        };
    }

    [Fact]
    public void NoErrorStateKeepsTheRendererWithoutAsking()
    {
        Assert.False(Create(0).ShouldCloseAfterRendererError(ErrorStateType.NONE, GpuMode.NVIDIA, "GPU 0"));
        Assert.Empty(_asked);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    [InlineData(null, true)]
    public void TheUsersChoiceDecidesAndAClosingOffersFeedback(int? pick, bool close)
    {
        Assert.Equal(close, Create(pick).ShouldCloseAfterRendererError(RendererError, GpuMode.NVIDIA, "GPU 0", "lost device " + pick));
        Assert.Single(_asked);
        Assert.Equal(close ? 1 : 0, _posted.Count);
    }

    [Fact]
    public void AnAlwaysIgnoredErrorIsNotAskedAgainButAnotherIs()
    {
        var handler = Create(2);
        var error = new EngineErrorState { ErrorCode = RendererError, Message = "ignored " + Guid.NewGuid() };
        Assert.False(handler.ShouldCloseAfterRendererError(error));
        Assert.False(handler.ShouldCloseAfterRendererError(error));
        Assert.Single(_asked);
        handler.ShouldCloseAfterRendererError(RendererError, GpuMode.AMD, "GPU 1", "another error " + Guid.NewGuid());
        Assert.Equal(2, _asked.Count);
    }
}

/// <summary>
/// An interface whose calls all go to one handler.
/// </summary>
public class Fake<T> : DispatchProxy
{
    private Func<MethodInfo, object[], object> _handler;

    public static T Of(Func<MethodInfo, object[], object> handler)
    {
        var fake = Create<T, Fake<T>>();
        ((Fake<T>)(object)fake)._handler = handler;
        return fake;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args) => _handler(targetMethod, args);
}
