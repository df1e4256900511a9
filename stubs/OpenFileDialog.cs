// Stand-in for the open-file dialog, which a console can't show: prints its title and the extensions
// it takes and reads one path from standard input. An empty line is a cancel, and so is a path that
// names no file, which a real dialog would not let through.
using System;
using System.IO;

namespace FileDialogs {
    public static class OpenFileDialog {
        /// <summary>
        /// The chosen file's path, or "" where the dialog is cancelled.
        /// </summary>
        public static string Show(string title, string[] extensions) {
            Console.WriteLine($"{title} ({string.Join(", ", extensions)}), path:");
            string path = Console.ReadLine()?.Trim() ?? "";
            if (path != "" && !File.Exists(path)) {
                Console.WriteLine($"No file at {path}: a real dialog would not let it through; taken as a cancel.");
                return "";
            }
            return path;
        }
    }
}
