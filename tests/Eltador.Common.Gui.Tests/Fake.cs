using System.Reflection;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// An implementation of an interface whose calls go to the given handler; calls the handler leaves unanswered
/// (null) return the default of their return type.
/// </summary>
public class Fake : DispatchProxy
{
    private Func<MethodInfo, object[], object> _handler;

    public static T Of<T>(Func<MethodInfo, object[], object> handler = null) where T : class
    {
        var proxy = Create<T, Fake>();
        ((Fake)(object)proxy)._handler = handler;
        return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        var result = _handler?.Invoke(targetMethod, args);
        if (result != null || targetMethod.ReturnType == typeof(void))
        {
            return result;
        }

        return targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }
}
