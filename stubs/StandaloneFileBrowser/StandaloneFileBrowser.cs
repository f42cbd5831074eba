// Stand-in for SFB (UnityStandaloneFileBrowser): the OS file dialog is the host's. The "user" answers it through the
// setting SFB_OPEN_FILE (environment variable, which the player may also set while running): the chosen path, or
// several separated by the system's path separator when multiselect. Unset or empty: the dialog was cancelled (no path).
using System;
using System.IO;

namespace SFB
{
    // The dialog's filters: the "user" who answers through SFB_OPEN_FILE reads none of them.
    public struct ExtensionFilter
    {
        public ExtensionFilter(string filterName, params string[] filterExtensions) { }
    }

    public class StandaloneFileBrowser
    {
        const string Setting = "SFB_OPEN_FILE";

        /// <summary>
        /// cb runs at once here, not after a real dialog closes.
        /// </summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string answer = Environment.GetEnvironmentVariable(Setting);
            string[] paths = string.IsNullOrEmpty(answer)
                ? new string[0]
                : answer.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (!multiselect && paths.Length > 1) paths = new[] { paths[0] };
            if (cb != null) cb(paths);
        }
    }
}
