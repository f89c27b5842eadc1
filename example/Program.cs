using System;
using System.IO;

using SOLTATOR.FPWAF;
using SOLTATOR.SusieControl;

namespace SOLTATOR.FPWAF.Example
{
    /// <summary>
    /// Lists the top level of a folder or an archive and copies all of it into another folder.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe SOURCE DEST (SOURCE: a folder, or a zip, lzh, rar or tar archive)");
                return 1;
            }

            var susieCenterControl = new SusieCenterControl();
            FilePathWithArchiveFunction item = FilePathControl.GetFilePathWithArchiveFunctionFromPath(args[0]);
            if (File.Exists(args[0]))
            {
                // An archive is browsed from its root: LibraryPath is the archive and Path null.
                item.LibraryPath = item.Path;
                item.Path = null;
            }

            FilePathWithArchiveFunctions fPWAFs = FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(item,
                susieCenterControl, FilePathControl.FileFolderEnum.File | FilePathControl.FileFolderEnum.Folder);
            foreach (FilePathWithArchiveFunction fPWAF in fPWAFs)
                Console.WriteLine(fPWAF.TTFACCFileType + "\t" + fPWAF.Path + "\t" + fPWAF.FileSize);

            FilePathControl.FileCopySusieSuccess += fPWAF => Console.WriteLine("copied " + fPWAF.Path);
            FilePathControl.FileCopySusieFail += fPWAF => Console.WriteLine("not copied " + fPWAF.Path);
            FilePathControl.FileCopyFromfPWAF(args[1], fPWAFs, susieCenterControl, IntPtr.Zero);
            return 0;
        }
    }
}
