// Stand-in for the Windows archiver DLL UNRAR32: each call hands on to ArchiverDll, which reads
// rar archives here.

using System;
using System.Text;

namespace SOLTATOR.Compress.LCTP
{
    public class RAR
    {
        private static ArchiverDll archiverDll = new ArchiverDll("rar");

        /// <summary>
        /// output stays empty and size is not read here, where Unrar in UNRAR32 writes the
        /// command's messages into output.
        /// </summary>
        public static int Unrar(IntPtr hwnd, string cmd, StringBuilder output, int size)
        {
            return archiverDll.Command(cmd);
        }

        public static IntPtr UnrarOpenArchive(IntPtr hwnd, string archive, int mode)
        {
            return archiverDll.OpenArchive(archive);
        }

        public static int UnrarFindFirst(IntPtr hArcData, string wildName, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindFirst(hArcData, wildName);
        }

        public static int UnrarFindNext(IntPtr hArcData, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindNext(hArcData);
        }

        public static void UnrarGetFileName(IntPtr hArcData, StringBuilder buffer, int size)
        {
            archiverDll.GetFileName(hArcData, buffer);
        }

        public static uint UnrarGetWriteTime(IntPtr hArcData)
        {
            return archiverDll.GetWriteTime(hArcData);
        }

        public static long UnrarGetOriginalSize(IntPtr hArcData)
        {
            return archiverDll.GetOriginalSize(hArcData);
        }

        public static void UnrarCloseArchive(IntPtr hArcData)
        {
            archiverDll.CloseArchive(hArcData);
        }
    }
}
