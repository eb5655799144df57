/*
 * Opens a path in explorer.exe, choosing the command-line switch by whether the path names an
 * existing directory.
 */
using UnityEngine;
using System.IO;
using System.Diagnostics;

namespace Toolbox {
    public static class SystemTools {
        /// <summary>
        /// "Only works on Windows. (Sorry!)" -Unity 2017
        /// </summary>
        public static void RevealInExplorer(string path) {
            bool isDir = false;
            // Slashes are converted first so the same string is both tested with Directory.Exists
            // and passed to explorer.
            string adjustedPath = path.Replace("/", "\\");
            if(Directory.Exists(adjustedPath)) {
                isDir = true;
            }
            Process.Start("explorer.exe", (isDir ? "/root," : "/select,") + adjustedPath);
        }
    }
}
