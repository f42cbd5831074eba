/*
 * Picks the open command for the platform, falling back to xdg-open when it is neither Windows nor
 * macOS, and starts it with the path as its only argument. A failure to start is logged, not
 * thrown.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

// Shows a folder in the system's file browser (Explorer, Finder, or the desktop's through xdg-open).
public static class OpenInFileBrowser
{
    public static void Open(string path)
    {
        string browser = "xdg-open";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            browser = "explorer.exe";
            path = path.Replace('/', '\\');
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            browser = "open";
        }
        try
        {
            ProcessStartInfo start = new ProcessStartInfo(browser);
            // ArgumentList passes the path as a single argument, so spaces in it need no quoting.
            start.ArgumentList.Add(path);
            start.UseShellExecute = false;
            Process.Start(start);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("Could not open " + path + ": " + e.Message);
        }
    }
}
