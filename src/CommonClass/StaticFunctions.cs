using System;
using System.IO;

using SOLTATOR.Win32;

namespace SOLTATOR.CommonClass
{
    public class StaticFunctions
    {
        /// <summary>
        /// True when extension, as Path.GetExtension gives it, is one of extensions, whatever its
        /// case.
        /// </summary>
        public static bool CheckExtension(string extension, string[] extensions)
        {
            foreach (string item in extensions)
            {
                if (string.Compare(extension, item, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a listed zip entry name into a spec that matches only that name: the extractor
        /// reads '[' as the start of a wildcard, so each one becomes "[[]".
        /// </summary>
        public static string GetZipStringConv(string path)
        {
            return path.Replace("[", "[[]");
        }

        /// <summary>
        /// Copies each file into the folder to, overwriting, and each folder with all it holds.
        /// FO_COPY is the only operation; handle is not used.
        /// </summary>
        public static void SHFileOperation(IntPtr handle, string[] paths, string to, SHFileOperationFlag flag)
        {
            Directory.CreateDirectory(to);
            foreach (string path in paths)
            {
                string toPath = Path.Combine(to, Path.GetFileName(path));
                if (Directory.Exists(path))
                    SHFileOperation(handle, Directory.GetFileSystemEntries(path), toPath, flag);
                else
                    File.Copy(path, toPath, true);
            }
        }
    }
}
