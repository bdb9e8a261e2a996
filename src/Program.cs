/*
 * Parses the command line, then runs either a silent install or a windowed setup, and returns the
 * resulting exit code. "/S" selects silent mode and "/LANG=" overrides the language chosen from
 * the UI culture. "/D=" takes every remaining argument as the destination. Any exception shows a
 * message box, unless running silently, and returns 1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

static class SetupLocale
{
    /// <summary>
    /// Defaults from the UI culture. Main may overwrite it before any text is produced.
    /// </summary>
    internal static bool English = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";

    internal static string Text(string french, string english)
    {
        return English ? english : french;
    }
}

static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        bool silent = false;
        string destination = null;
        try
        {
            // "/D=" must come last. For example, arguments "/S", "/D=C:\Program", "Files\Mogahmo"
            // join to "C:\Program Files\Mogahmo".
            for (int index = 0; index < args.Length; index++)
            {
                if (string.Equals(args[index], "/S", StringComparison.OrdinalIgnoreCase))
                    silent = true;
                else if (string.Equals(args[index], "/LANG=en", StringComparison.OrdinalIgnoreCase))
                    SetupLocale.English = true;
                else if (string.Equals(args[index], "/LANG=fr", StringComparison.OrdinalIgnoreCase))
                    SetupLocale.English = false;
                else if (args[index].StartsWith("/D=", StringComparison.OrdinalIgnoreCase))
                {
                    // A destination may contain spaces, as required by /D.
                    destination = string.Join(" ", args, index, args.Length - index).Substring(3);
                    // Relative paths are rejected. GetFullPath then normalises the rooted path.
                    if (!Path.IsPathRooted(destination))
                        throw new ArgumentException(SetupLocale.Text("Le dossier doit être un chemin absolu.", "The destination must be an absolute path."));
                    destination = Path.GetFullPath(destination);
                    // The rest of the arguments were already consumed into the destination.
                    break;
                }
            }

            // Silent mode shows no window and returns the installer's own exit code.
            if (silent)
            {
                using (InstallRunner runner = new InstallRunner(destination))
                    return runner.Install();
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (SetupWindow window = new SetupWindow(destination))
            {
                Application.Run(window);
                return window.ExitCode;
            }
        }
        catch (Exception exception)
        {
            // In silent mode the error is reported only through exit code 1.
            if (!silent)
                MessageBox.Show(exception.Message, SetupLocale.Text("Installation de Mogahmo", "Mogahmo Setup"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
