// Stand-in for the Windows archiver DLL UNZIP32: each call hands on to ArchiverDll, which reads
// zip archives here.

using System;
using System.Text;

namespace SOLTATOR.Compress.LCTP
{
    public class ZIP
    {
        private static ArchiverDll archiverDll = new ArchiverDll("zip");

        /// <summary>
        /// output stays empty and size is not read here, where UnZip in UNZIP32 writes the
        /// command's messages into output up to size characters.
        /// </summary>
        public static int UnZip(IntPtr hwnd, string cmd, StringBuilder output, int size)
        {
            return archiverDll.Command(cmd);
        }

        public static IntPtr UnZipOpenArchive(IntPtr hwnd, string archive, int mode)
        {
            return archiverDll.OpenArchive(archive);
        }

        public static int UnZipFindFirst(IntPtr hArcData, string wildName, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindFirst(hArcData, wildName);
        }

        public static int UnZipFindNext(IntPtr hArcData, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindNext(hArcData);
        }

        public static void UnZipGetFileName(IntPtr hArcData, StringBuilder buffer, int size)
        {
            archiverDll.GetFileName(hArcData, buffer);
        }

        public static uint UnZipGetWriteTime(IntPtr hArcData)
        {
            return archiverDll.GetWriteTime(hArcData);
        }

        public static long UnZipGetOriginalSize(IntPtr hArcData)
        {
            return archiverDll.GetOriginalSize(hArcData);
        }

        public static void UnZipCloseArchive(IntPtr hArcData)
        {
            archiverDll.CloseArchive(hArcData);
        }

        public static int UnZipExtractMem(IntPtr hwnd, string cmd, byte[] buffer, uint size, ref int time,
            IntPtr attr, ref uint writeSize)
        {
            return archiverDll.ExtractMem(cmd, buffer, size, out time, out writeSize);
        }
    }
}
