// Replacement for Crosstales' FileBrowser: no dialog is shown; it answers the path that the host or a test sets.
namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        public string Name { get; }

        public string[] Extensions { get; }
    }

    public static class FileBrowser
    {
        /// <summary>The path the next dialog answers; empty means the user cancelled.</summary>
        public static string NextPath { get; set; } = "";

        /// <summary>
        /// Shows no dialog and ignores its arguments, unlike Crosstales, which opens one.
        /// </summary>
        public static string OpenSingleFile(string title, string directory, params string[] extensions) => NextPath;

        public static string OpenSingleFile(string title, string directory, params ExtensionFilter[] extensions) => NextPath;

        public static string OpenSingleFolder(string title, string directory) => NextPath;

        /// <summary>The folder and file name that the last save dialog proposed.</summary>
        public static (string directory, string defaultName) LastSave { get; private set; }

        public static string SaveFile(string title, string directory, string defaultName, string extension)
        {
            LastSave = (directory, defaultName + "." + extension);
            return NextPath;
        }
    }
}
