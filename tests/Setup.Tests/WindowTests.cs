using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms wants one thread, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WindowTests
{
    internal static SetupWindow Open(bool english, string destination = null)
    {
        SetupLocale.English = english;
        var window = new SetupWindow(destination);
        window.Show();
        Application.DoEvents();
        return window;
    }

    internal static T Field<T>(SetupWindow window, string name)
    {
        return (T)typeof(SetupWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    internal static void PumpUntil(Func<bool> done, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void OpensOnTheFirstSlide()
    {
        using (SetupWindow window = Open(true))
        {
            Assert.Equal("1 / 5", Field<Label>(window, "count").Text);
            Assert.Equal("Pick up where you left off.", Field<Label>(window, "slideTitle").Text);
            Assert.Equal("Ready to install", Field<Label>(window, "status").Text);
            Assert.StartsWith("VERSION 1.0.0", Field<Label>(window, "badge").Text);
            Assert.Equal("Install Drarenix", Field<Button>(window, "primary").Text);
        }
    }

    [Fact]
    public void SlidesWrapAndManualNavigationStopsAutoplay()
    {
        using (SetupWindow window = Open(true))
        {
            Label count = Field<Label>(window, "count");
            Button playback = Field<Button>(window, "playback");
            if (playback.Text == "Play") playback.PerformClick();
            Assert.Equal("Pause", playback.Text);
            PumpUntil(() => count.Text != "1 / 5", 8);
            Assert.Equal("2 / 5", count.Text);

            Field<Button>(window, "previous").PerformClick();
            Field<Button>(window, "previous").PerformClick();
            Assert.Equal("5 / 5", count.Text);
            Assert.Equal("Play", playback.Text);

            playback.PerformClick();
            Field<Button>(window, "next").PerformClick();
            Assert.Equal("1 / 5", count.Text);
            Assert.Equal("Play", playback.Text);
        }
    }

    [Fact]
    public void LanguageChooserFlipsTheTexts()
    {
        using (SetupWindow window = Open(false))
        {
            ComboBox language = Field<ComboBox>(window, "language");
            Assert.Equal("Gardez le fil.", Field<Label>(window, "slideTitle").Text);
            language.SelectedIndex = 1;
            Assert.Equal("Pick up where you left off.", Field<Label>(window, "slideTitle").Text);
            Assert.Equal("Next", Field<Button>(window, "next").Text);
            language.SelectedIndex = 0;
            Assert.Equal("Prêt à installer", Field<Label>(window, "status").Text);
            Assert.Equal("Installer Drarenix", window.Text);
        }
    }

    [Fact]
    public void CancelClosesTheWindow()
    {
        using (SetupWindow window = Open(true))
        {
            Field<Button>(window, "dismiss").PerformClick();
            Assert.False(window.Visible);
        }
    }

    [Fact]
    public void InstallEndsOnTheCompletionScreen()
    {
        string folder = Path.Combine(Path.GetTempPath(), "Mogahmo Test " + Guid.NewGuid().ToString("N"));
        int leftovers = Directory.GetDirectories(Path.GetTempPath(), "Mogahmo-Setup-*").Length;
        try
        {
            using (SetupWindow window = Open(true, folder))
            {
                Label status = Field<Label>(window, "status");
                Field<Button>(window, "primary").PerformClick();
                window.Close();
                Assert.True(window.Visible);
                PumpUntil(() => status.Text == "Installing Drarenix files…", 10);
                Assert.Equal("Installing Drarenix files…", status.Text);
                PumpUntil(() => status.Text.StartsWith("Installation "), 30);
                Assert.Equal("Installation complete", status.Text);
                Assert.Equal(0, window.ExitCode);
                Assert.Equal("Open Drarenix", Field<Button>(window, "primary").Text);
                Assert.True(File.Exists(Path.Combine(folder, "Mogahmo.exe")));
                Assert.Equal(leftovers, Directory.GetDirectories(Path.GetTempPath(), "Mogahmo-Setup-*").Length);
            }
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void FailedInstallOffersTryAgain()
    {
        string file = Path.GetTempFileName();
        try
        {
            using (SetupWindow window = Open(true, Path.Combine(file, "Mogahmo")))
            {
                Label status = Field<Label>(window, "status");
                Field<Button>(window, "primary").PerformClick();
                PumpUntil(() => status.Text.StartsWith("Installation "), 30);
                Assert.Equal("Installation was interrupted. Close Drarenix and try again.", status.Text);
                Assert.Equal(1, window.ExitCode);
                Assert.Equal("Try again", Field<Button>(window, "primary").Text);
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void OutgoingIconKeepsItsCentredSizeDuringTheFade()
    {
        using (var showcase = new Showcase { Size = new Size(200, 200) })
        using (var icon = new Bitmap(100, 100))
        using (var slide = new Bitmap(100, 100))
        using (var shot = new Bitmap(200, 200))
        {
            using (Graphics paint = Graphics.FromImage(icon)) paint.Clear(Color.Red);
            showcase.SetImage(icon, false, true);
            showcase.SetImage(slide, true, false);
            showcase.DrawToBitmap(shot, new Rectangle(0, 0, 200, 200));
            // The new slide is transparent, so only the outgoing icon shows: in the middle 48 percent.
            Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(100, 100).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), shot.GetPixel(20, 100).ToArgb());
        }
    }
}
