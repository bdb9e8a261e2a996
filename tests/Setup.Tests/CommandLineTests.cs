using System.Diagnostics;
using System.IO;
using Xunit;

public class CommandLineTests
{
    /// <summary>Starts the built Setup.exe as a user does and returns its exit code.</summary>
    internal static int RunSetup(string arguments)
    {
        var start = new ProcessStartInfo(typeof(InstallRunner).Assembly.Location, arguments) { UseShellExecute = false };
        using (Process process = Process.Start(start))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    [Fact]
    public void BothCreditTextsAreEmbedded()
    {
        using (var french = new StreamReader(InstallRunner.Resource("credits.txt")))
        using (var english = new StreamReader(InstallRunner.Resource("credits-en.txt")))
            Assert.NotEqual(french.ReadToEnd(), english.ReadToEnd());
    }

    [Fact]
    public void SilentRelativeDestinationExitsWithOne()
    {
        Assert.Equal(1, RunSetup("/S /D=relative/folder"));
    }
}
