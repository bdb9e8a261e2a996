using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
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

    [Fact]
    public void SilentInstallPutsTheAppInTheDestination()
    {
        string folder = Path.Combine(Path.GetTempPath(), "Mogahmo Test " + Guid.NewGuid().ToString("N"));
        try
        {
            Assert.Equal(0, RunSetup("/S /D=" + folder));
            Assert.True(File.Exists(Path.Combine(folder, "Mogahmo.exe")));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Mogahmo.Windows"))
                Assert.Equal(folder, key.GetValue("InstallLocation"));
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void OpeningAFolderWithoutTheAppFails()
    {
        string folder = Path.Combine(Path.GetTempPath(), "Mogahmo Test " + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            Assert.ThrowsAny<Exception>(() => InstallRunner.OpenMogahmo(folder));
        }
        finally
        {
            Directory.Delete(folder);
        }
    }
}
