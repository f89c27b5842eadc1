// Stand-in for the Windows archiver DLL UNLHA32: each call hands on to ArchiverDll, which reads
// lzh archives here.

using System;
using System.Text;

namespace SOLTATOR.Compress.LCTP
{
    public class LHA
    {
        private static ArchiverDll archiverDll = new ArchiverDll("lzh");

        public static int Unlha(IntPtr hwnd, string cmd, StringBuilder output, int size)
        {
            return archiverDll.Command(cmd);
        }

        public static IntPtr UnlhaOpenArchive(IntPtr hwnd, string archive, int mode)
        {
            return archiverDll.OpenArchive(archive);
        }

        public static int UnlhaFindFirst(IntPtr hArcData, string wildName, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindFirst(hArcData, wildName);
        }

        public static int UnlhaFindNext(IntPtr hArcData, ref INDIVIDUALINFO individualInfo)
        {
            return archiverDll.FindNext(hArcData);
        }

        public static void UnlhaGetFileName(IntPtr hArcData, StringBuilder buffer, int size)
        {
            archiverDll.GetFileName(hArcData, buffer);
        }

        public static uint UnlhaGetWriteTime(IntPtr hArcData)
        {
            return archiverDll.GetWriteTime(hArcData);
        }

        public static long UnlhaGetOriginalSize(IntPtr hArcData)
        {
            return archiverDll.GetOriginalSize(hArcData);
        }

        public static void UnlhaCloseArchive(IntPtr hArcData)
        {
            archiverDll.CloseArchive(hArcData);
        }

        /// <summary>
        /// time, attr and writeSize are never written here, where UnlhaExtractMem in UNLHA32 stores
        /// the time stamp, attributes and written size through them.
        /// </summary>
        public static int UnlhaExtractMem(IntPtr hwnd, string cmd, byte[] buffer, uint size, IntPtr time,
            IntPtr attr, IntPtr writeSize)
        {
            return archiverDll.ExtractMem(cmd, buffer, size, out _, out _);
        }
    }
}
