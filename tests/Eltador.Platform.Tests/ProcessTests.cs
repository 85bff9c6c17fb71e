using System.Diagnostics;
using System.Text;
using Eltador.Execution;
using Xunit;

namespace Eltador.Platform.Tests;

public class ProcessTests
{
    [Fact]
    public void StartsARealProcessAndReadsItsOutput()
    {
        var provider = new ProcessProvider();
        var startInfo = new ProcessStartInfo("/bin/echo") { RedirectStandardOutput = true };
        startInfo.ArgumentList.Add("hello world");

        var handle = provider.Start(startInfo);
        var output = handle.StandardOutput.ReadToEnd();
        handle.WaitForExit();

        Assert.Equal("hello world\n", output);
        Assert.True(handle.HasExited);
        Assert.Contains(provider.GetProcesses(), p => p.Id == provider.GetCurrentProcess().Id);
    }

    [Fact]
    public void StartWithoutInheritedHandlesRejectsRedirection()
    {
        var startInfo = new ProcessStartInfo("/bin/echo") { RedirectStandardOutput = true };

        Assert.Throws<NotImplementedException>(() => new ProcessProvider().StartWithoutInheritedFileHandles(startInfo));
    }

    [Fact]
    public void PasteArgumentsQuotesOnlyWhatNeedsIt()
    {
        var builder = new StringBuilder();
        foreach (var argument in new[] { @"plain\path", "", "two words", @"say ""hi""", @"dir with space\", @"a b\""c" })
        {
            PasteArguments.AppendArgument(builder, argument);
        }

        Assert.Equal(@"plain\path """" ""two words"" ""say \""hi\"""" ""dir with space\\"" ""a b\\\""c""", builder.ToString());
    }
}
