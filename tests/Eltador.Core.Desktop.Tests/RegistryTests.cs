using Eltador.Registry;
using Xunit;

namespace Eltador.Core.Desktop.Tests;

/// <summary>
/// The core's registry storage (licence keys, grace-period tokens) over the machine's registry, Wine's here.
/// </summary>
public class RegistryTests
{
    [Fact]
    public void AValueIsSavedReadAndRemovedUnderTheCompanyKeyOfTheCurrentUser()
    {
        const string name = "Eltador.Core.Desktop.Tests";
        var storage = new RegistryStorage(new NativeRegistryProvider());
        storage.SaveToCurrentUser(name, "42");
        Assert.Equal("42", storage.ReadFromCurrentUser<string>(name));

        storage.RemoveFromCurrentUser(name);
        Assert.Null(storage.ReadFromCurrentUser<string>(name));
    }
}
