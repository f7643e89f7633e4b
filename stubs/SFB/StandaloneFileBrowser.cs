// Stand-in for SFB (UnityStandaloneFileBrowser, namespace SFB): the native open/save dialogs become a prompt
// on the host's output, and the chosen path is the next input line; an empty line or end of input cancels.
using System.IO;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string path = Ask($"[open file] {title} (*.{extension})");
            return path.Length == 0 ? new string[0] : new[] { path };
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            string path = Ask($"[save file] {title} ({defaultName}.{extension})");
            if (path.Length > 0 && !string.IsNullOrEmpty(extension) && !Path.HasExtension(path)) path += "." + extension;
            return path;
        }

        static string Ask(string prompt)
        {
            UnityEngine.Host.Output?.WriteLine(prompt);
            return (UnityEngine.Host.ReadLine() ?? "").Trim();
        }
    }
}
