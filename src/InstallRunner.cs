/*
 * Extracts an embedded installer into a new temporary folder, runs it silently, and removes the
 * folder afterwards. The constructor creates the folder, and Install and Stage both rely on it.
 * Install copies the "installer.exe" resource there, then blocks until the child process exits and
 * returns its exit code. Stage can be polled for the last non-empty line of progress.txt in that
 * same folder. OpenMogahmo is static and separate: it starts Mogahmo.exe from a given folder, or
 * from the InstallLocation value in the current user's uninstall entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

sealed class InstallRunner : IDisposable
{
    private readonly string directory;
    private readonly string destination;

    internal InstallRunner(string destination)
    {
        this.destination = destination;
        // The N-format GUID gives each runner its own folder, so the CreateNew in Install never
        // finds an existing Installer.exe.
        directory = Path.Combine(Path.GetTempPath(), "Mogahmo-Setup-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
    }

    internal static Stream Resource(string name)
    {
        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        if (stream == null)
            throw new InvalidOperationException(SetupLocale.Text("Ressource d’installation manquante.", "A setup resource is missing."));
        return stream;
    }

    internal int Install()
    {
        string installer = Path.Combine(directory, "Installer.exe");
        using (Stream input = Resource("installer.exe"))
        using (FileStream output = new FileStream(installer, FileMode.CreateNew))
            input.CopyTo(output);

        // A null destination passes only "/S". Otherwise the path is appended unquoted, so
        // "C:\Program Files\Mogahmo" gives "/S /D=C:\Program Files\Mogahmo".
        ProcessStartInfo start = new ProcessStartInfo(installer, "/S" + (destination == null ? "" : " /D=" + destination));
        start.UseShellExecute = false;
        start.CreateNoWindow = true;
        start.EnvironmentVariables["MOGAHMO_REPORT_PROGRESS"] = "1";
        start.EnvironmentVariables["MOGAHMO_SETUP_LANGUAGE"] = SetupLocale.English ? "en" : "fr";
        using (Process process = Process.Start(start))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    internal string Stage()
    {
        try
        {
            // FileShare.ReadWrite lets the file be read while another process still holds it open
            // for writing. A missing file or folder raises an IOException subclass, so Stage
            // returns "".
            using (FileStream file = new FileStream(Path.Combine(directory, "progress.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(file))
            {
                string value = "";
                string line;
                // Keeps only the last non-empty line. Lines "copy", "done" and "" yield "done".
                while ((line = reader.ReadLine()) != null)
                    if (line.Length > 0)
                        value = line;
                return value;
            }
        }
        catch (IOException)
        {
            return "";
        }
    }

    internal static void OpenMogahmo(string destination)
    {
        // With no destination, the path comes from HKCU. A missing key or a non-string value
        // leaves null, which the check below rejects.
        if (destination == null)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(
                "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Mogahmo.Windows"))
                destination = key == null ? null : key.GetValue("InstallLocation") as string;
        }
        if (string.IsNullOrWhiteSpace(destination))
            throw new InvalidOperationException(SetupLocale.Text("Dossier de Mogahmo introuvable.", "Mogahmo’s installation folder could not be found."));

        string executable = Path.Combine(destination, "Mogahmo.exe");
        Process.Start(new ProcessStartInfo(executable) { WorkingDirectory = destination, UseShellExecute = true });
    }

    public void Dispose()
    {
        try
        {
            File.Delete(Path.Combine(directory, "Installer.exe"));
            File.Delete(Path.Combine(directory, "progress.txt"));
            Directory.Delete(directory);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
