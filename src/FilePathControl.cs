/*
 * Turns disk paths and entries of ZIP, LZH, RAR and Susie-plugin archives into
 * FilePathWithArchiveFunction items. It can list a folder one level deep, read an entry's bytes
 * into memory, and copy a mixed selection into a disk folder. Each archive listing opens the
 * archive through its library and walks the entries from FindFirst to FindNext; an entry is a
 * folder when its path ends in a separator. GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder
 * then cuts that flat list down to one folder level. FileCopyFromfPWAF copies disk items in one
 * shell call and extracts archive items per archive. Susie copies report each entry through two
 * static events; library extractions run under a lock on the class type, which keeps calls from
 * writing the one fixed response file at the same time.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

using System.Windows.Forms;

using System.IO;
using System.Text;

using SOLTATOR.SusieControl;
using SOLTATOR.Compress.LCTP;
using SOLTATOR.CommonClass;
using SOLTATOR.Win32;


namespace SOLTATOR.FPWAF
{
    /// <summary>
    /// Only static members: the shared state is the two event delegates and the response file path
    /// beside the executable.
    /// </summary>
    public class FilePathControl
    {
        /// <summary>
        /// Signature of both copy events; the argument is the archive entry that was written or
        /// that failed.
        /// </summary>
        public delegate void FileCopySusieDelegate(FilePathWithArchiveFunction fPWAF);
        /// <summary>
        /// Backing field for FileCopySusieSuccess, raised after a Susie entry's bytes have been
        /// written and the file closed; it is null while no handler is attached, and each raise
        /// site checks for that.
        /// </summary>
        private static FileCopySusieDelegate m_FileCopySusieSuccess;
        public static event FileCopySusieDelegate FileCopySusieSuccess
        {
            // Synchronized on a static accessor locks on the type object, the same lock the
            // library extractions in FileCopyFromfPWAF take, so attaching or removing a handler
            // waits while an extraction is running.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_FileCopySusieSuccess += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_FileCopySusieSuccess -= value;
            }
        }

        /// <summary>
        /// Backing field for FileCopySusieFail, raised for a Susie entry that would land outside
        /// the target folder or whose check or write threw.
        /// </summary>
        private static FileCopySusieDelegate m_FileCopySusieFail;
        public static event FileCopySusieDelegate FileCopySusieFail
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_FileCopySusieFail += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_FileCopySusieFail -= value;
            }
        }

        /// <summary>
        /// Copies a mixed selection into copyFolder. Items with no LibraryPath are disk paths; the
        /// rest are archive entries. Archive folders are recreated as subfolders and filled by a
        /// recursive call on their one-level listing. Archive files are grouped by archive so each
        /// ZIP, LZH or RAR archive is extracted with one library call. copyFolder must be
        /// non-empty, since its last character is read.
        /// </summary>
        public static void FileCopyFromfPWAF(string copyFolder, FilePathWithArchiveFunctions fPWAFs,
            SusieCenterControl susieCenterControl, IntPtr handle)
        {
            // Collects the archive entries, those with a LibraryPath.
            var fPWAFsArchive = new FilePathWithArchiveFunctions();
            // Maps each archive path to the entries to take from it. Keys are compared as exact
            // strings, so one archive spelled two ways forms two groups.
            var hashtable = new Hashtable();

            var fPWAFsFilesystem = new FilePathWithArchiveFunctions();

            // Split by LibraryPath only; the entry type is sorted out below.
            foreach (FilePathWithArchiveFunction copyItem in fPWAFs)
            {
                if (copyItem.LibraryPath == null)
                    fPWAFsFilesystem.AppendFilePathWithArchiveFunction(copyItem);
                else
                    fPWAFsArchive.AppendFilePathWithArchiveFunction(copyItem);
            }

            // Folders inside archives carry ArchiveFolder; plain entries carry ArchiveFile.
            var fPWAFsArchiveFolder = GetFPWAFsFomrFPWAFsFromTTFACCFileType(fPWAFsArchive,
                TTFACCFileType.ArchiveFolder);
            // Archive entries of any other type end up in neither list and are not copied.
            var fPWAFsArchiveInSide = GetFPWAFsFomrFPWAFsFromTTFACCFileType(fPWAFsArchive,
                TTFACCFileType.ArchiveFile);

            foreach (FilePathWithArchiveFunction folderItem in fPWAFsArchiveFolder)
            {
                if (folderItem.LibraryPath != null)
                {
                    // The folder's last character is read, so its in-archive path must be
                    // non-empty.
                    char folderLast = folderItem.Path[folderItem.Path.Length - 1];
                    char copyFolderLast = copyFolder[copyFolder.Length - 1];
                    string folderName;
                    string writePath;
                    // The trailing separator is cut before GetFileName, which would otherwise
                    // return an empty name; e.g. "a/b/" gives "b".
                    if ((folderLast == '\\') || (folderLast == '/'))
                        folderName = Path.GetFileName(folderItem.Path.Substring(0, folderItem.Path.Length - 1));
                    else
                        folderName = Path.GetFileName(folderItem.Path);
                    // Joins with a backslash unless copyFolder already ends in a separator: "out"
                    // and "b" give "out\b", and "out\" and "b" give the same.
                    if ((copyFolderLast == '\\') || (copyFolderLast == '/'))
                        writePath = copyFolder + folderName;
                    else
                        writePath = copyFolder + '\\' + folderName;
                    // CreateDirectory does nothing when the folder already exists, so copying into
                    // an existing subfolder is allowed.
                    Directory.CreateDirectory(writePath);
                    // Each archive folder relists the whole archive, then keeps only this folder's
                    // direct files and subfolders.
                    FilePathWithArchiveFunctions fPWAFsFolder =
                        GetFilePathWithArchiveFunctionsFromLibraryFile(susieCenterControl,
                            folderItem.LibraryPath);
                    fPWAFsFolder = GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder(
                        fPWAFsFolder, folderItem.Path, FileFolderEnum.File | FileFolderEnum.Folder);
                    // The recursion copies the children into the new subfolder; nested subfolders
                    // recurse again, so the call depth follows the folder depth in the archive.
                    FileCopyFromfPWAF(writePath, fPWAFsFolder, susieCenterControl, handle);
                }
            }
            foreach (FilePathWithArchiveFunction archiveInSideItem in fPWAFsArchiveInSide)
            {
                // The Hashtable indexer gives null for a missing key, which starts a new group for
                // that archive.
                var fPWAFs2LibraryFile =
                    (FilePathWithArchiveFunctions) hashtable[archiveInSideItem.LibraryPath];
                if (hashtable[archiveInSideItem.LibraryPath] == null)
                {
                    fPWAFs2LibraryFile = new FilePathWithArchiveFunctions();
                    hashtable[archiveInSideItem.LibraryPath] = fPWAFs2LibraryFile;
                    fPWAFs2LibraryFile.AppendFilePathWithArchiveFunction(archiveInSideItem);
                }
                else
                {
                    fPWAFs2LibraryFile.AppendFilePathWithArchiveFunction(archiveInSideItem);
                }
            }

            // One pass per archive; Hashtable order is not the order in which archives were first
            // seen.
            foreach (DictionaryEntry d in hashtable)
            {
                var fPWAFArchiveFile =
                    (FilePathWithArchiveFunctions) d.Value;
                string libraryFilePath = (string) d.Key;

                // Dispatch is by the lowercased extension of the archive: .zip, .lzh and .rar go
                // to their extraction libraries with a response file. Other extensions go to the
                // Susie plugins only when listed in archiveExtensions; otherwise the group is
                // skipped.
                if (Path.GetExtension(libraryFilePath).ToLower() ==
                    ".zip")
                {
                    // Held across writing the response file and the extraction that reads it, so a
                    // second copy cannot overwrite the list in between.
                    lock (typeof(FilePathControl))
                    {
                        // Writes the group's entry paths, one quoted path per line, and returns
                        // the fixed path that is passed after "@".
                        string respPath = MakeResponseFilePath(fPWAFArchiveFile);
                        // Output buffer handed to the library together with its size, 512.
                        var buff = new StringBuilder(512);
                        string copyCommandParam = copyFolder;
                        // The target folder is always passed with a trailing backslash.
                        if (copyCommandParam[copyCommandParam.Length - 1] != '\\')
                            copyCommandParam = copyCommandParam + '\\';
                        // E.g. archive a.zip and folder out give: -x -j "a.zip" "out\"
                        // "@<executable folder>\response2.lst".
                        string parameter = "-x -j \"" + libraryFilePath + "\" \"" + copyCommandParam +
                                           "\" \"@" + respPath + "\"";
                        ZIP.UnZip(handle, parameter, buff, 512);
                    }
                }
                else if (Path.GetExtension(libraryFilePath).ToLower() ==
                         ".lzh")
                {
                    lock (typeof(FilePathControl))
                    {
                        string respPath = MakeResponseFilePath(fPWAFArchiveFile);
                        var buff = new StringBuilder(512);
                        string copyCommandParam = copyFolder;
                        if (copyCommandParam[copyCommandParam.Length - 1] != '\\')
                            copyCommandParam = copyCommandParam + '\\';
                        // Same argument layout as the ZIP call, with the LZH library's own
                        // switches.
                        string parameter = "e -r2 -a1 \"" + libraryFilePath + "\" \"" + copyCommandParam +
                                           "\" \"@" + respPath + "\"";
                        LHA.Unlha(handle, parameter, buff, 512);
                    }
                }
                else if (Path.GetExtension(libraryFilePath).ToLower() ==
                         ".rar")
                {
                    lock (typeof(FilePathControl))
                    {
                        string respPath = MakeResponseFilePath(fPWAFArchiveFile);
                        var buff = new StringBuilder(512);
                        string copyCommandParam = copyFolder;
                        if (copyCommandParam[copyCommandParam.Length - 1] != '\\')
                            copyCommandParam = copyCommandParam + '\\';
                        // Same argument layout again, with the RAR library's switch.
                        string parameter = "-e \"" + libraryFilePath + "\" \"" + copyCommandParam +
                                           "\" \"@" + respPath + "\"";
                        RAR.Unrar(handle, parameter, buff, 512);
                    }
                }
                else if (StaticFunctions.CheckExtension(Path.GetExtension(libraryFilePath),
                    susieCenterControl.archiveExtensions))
                {
                    // Susie plugins extract one entry at a time into memory, so each entry is
                    // written with its own FileStream and reported separately.
                    foreach (FilePathWithArchiveFunction fPWAF in fPWAFArchiveFile)
                    {
                        string writeFilePath = copyFolder;
                        if (writeFilePath[writeFilePath.Length - 1] != '\\')
                            writeFilePath = writeFilePath + '\\';
                        // Only FileName is used, so entries with the same name from different
                        // archive folders overwrite one another in copyFolder.
                        writeFilePath = writeFilePath + fPWAF.FileName;
                        // Read outside the try, so an exception from the plugin is not turned into
                        // a Fail event.
                        byte[] writeBytes = GetByteFromSusieArchive(fPWAF, susieCenterControl);
                        try
                        {
                            // A FileName containing ".." or a rooted part can resolve outside
                            // copyFolder; e.g. "..\x.png" under "out" resolves to the parent of
                            // out. Such an entry raises Fail and is skipped.
                            if (!IsPathInsideFolder(copyFolder, writeFilePath))
                            {
                                if (m_FileCopySusieFail != null)
                                    m_FileCopySusieFail(fPWAF);
                                continue;
                            }
                            // FileMode.Create replaces an existing file of the same name.
                            using (var writeFStream = new FileStream(writeFilePath, FileMode.Create))
                            {
                                var writeBinaryW = new BinaryWriter(writeFStream);
                                writeBinaryW.Write(writeBytes);
                                // The writer is closed before the stream. If Write throws, the
                                // using block still closes the stream before the catch raises the
                                // Fail event.
                                writeBinaryW.Close();
                                writeFStream.Close();
                            }
                            // Raised only after the file has been written and closed.
                            if (m_FileCopySusieSuccess != null)
                                m_FileCopySusieSuccess(fPWAF);
                        }
                        catch
                        {
                            // Any exception from the check or the write ends up here, and the
                            // remaining entries are still processed.
                            if (m_FileCopySusieFail != null)
                                m_FileCopySusieFail(fPWAF);
                        }
                    }
                }
            }

            // Disk items are handled last, all in a single shell copy into copyFolder.
            var pathsArr = new string[fPWAFsFilesystem.Count];
            int intI = 0;
            foreach (FilePathWithArchiveFunction fPWAF in fPWAFsFilesystem)
                pathsArr[intI++] = fPWAF.Path;
            // The shell is not called when the selection has no disk items.
            if (intI > 0)
                StaticFunctions.SHFileOperation(handle, pathsArr, copyFolder,
                    SHFileOperationFlag.FO_COPY);
        }

        /// <summary>
        /// True only when filePath resolves to a location strictly below folder. A separator is
        /// appended to folder so "C:\out" does not match "C:\outer\a", and the length test rejects
        /// folder itself. Case is ignored, as in Windows paths; e.g. "C:\out" and "C:\OUT\a.png"
        /// give true.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string filePath)
        {
            string fullFolder = Path.GetFullPath(folder);
            if (fullFolder[fullFolder.Length - 1] != Path.DirectorySeparatorChar)
                fullFolder = fullFolder + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.Length > fullFolder.Length &&
                   fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the response file for one archive group and returns its path. The path is fixed,
        /// in the executable's folder, and FileMode.Create replaces its content on each call.
        /// </summary>
        private static string MakeResponseFilePath(FilePathWithArchiveFunctions fPWAFsArchiveFile)
        {
            string respPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\response2.lst";
            Stream respStream = File.Open(respPath, FileMode.Create);
            // The list is written in Shift_JIS.
            var respStreamWriter = new StreamWriter(respStream, Encoding.GetEncoding("shift_jis"));
            foreach (FilePathWithArchiveFunction o in fPWAFsArchiveFile)
            {
                string writeString;
                // ZIP entry paths go through GetZipStringConv, as GetByteFromZip does; other
                // archive types are written unchanged. The test runs per entry, though a group
                // always comes from one archive.
                if (Path.GetExtension(o.LibraryPath).ToLower() == ".zip")
                    writeString = StaticFunctions.GetZipStringConv(o.Path);
                else
                    writeString = o.Path;
                // Each path is wrapped in double quotes so names with spaces stay one argument.
                respStreamWriter.WriteLine("\"" + writeString + "\"");
            }
            // Closing the writer flushes the text and closes the stream before the library opens
            // the file.
            respStreamWriter.Close();
            return respPath;
        }

        /// <summary>
        /// Returns a clone that points one level up. Disk paths use Path.GetDirectoryName. Archive
        /// paths use GetDirectoryName and keep their trailing separator so they still match the
        /// folder form used when listing, e.g. "a/b/" becomes "a/"; a top-level entry gives a null
        /// Path, the archive root.
        /// </summary>
        public static FilePathWithArchiveFunction GetFPAFFromFPAFWithUpFolder(
            FilePathWithArchiveFunction filePathWithArchiveFunction)
        {
            var fPAF = filePathWithArchiveFunction.Clone() as FilePathWithArchiveFunction;

            // For a disk path a root such as "C:\" gives null from Path.GetDirectoryName.
            if (filePathWithArchiveFunction.LibraryPath == null)
                fPAF.Path = Path.GetDirectoryName(filePathWithArchiveFunction.Path);
            else if (filePathWithArchiveFunction.TTFACCFileType == TTFACCFileType.ArchiveFile)
                fPAF.Path = GetDirectoryName(filePathWithArchiveFunction.Path);
            else
                fPAF.Path =
                    GetDirectoryName(filePathWithArchiveFunction.Path.Substring(0,
                        filePathWithArchiveFunction.Path.Length - 1));

            return fPAF;
        }

        /// <summary>
        /// Expands one item: a disk folder becomes its direct files (no subfolders); a .zip or .lzh
        /// file or a Susie archive becomes its full entry list. Anything else, including a path not
        /// found on disk, is returned as a one-item list. Susie extensions are tested before .zip
        /// and .lzh, so a plugin that claims .zip wins.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFWAFFsFromFWAFFWithFolderArchive(
            FilePathWithArchiveFunction filePathWithArchiveFunction, SusieCenterControl susieCenterControl,
            bool saikiFlag)
        {
            var fWAFFs = new FilePathWithArchiveFunctions();
            string path = filePathWithArchiveFunction.Path;
            if (Directory.Exists(path))
                fWAFFs = GetFPWAFsFromFPWAFFolderWithFile(filePathWithArchiveFunction,
                    susieCenterControl);
            else if (StaticFunctions.CheckExtension(Path.GetExtension(path), susieCenterControl.archiveExtensions))
                fWAFFs = GetFilePathWithArchiveFunctionsFromSusieArchiveLibraryFile(path, susieCenterControl);
            else if (Path.GetExtension(path).ToLower() == ".zip")
                fWAFFs = GetFilePathWithArchiveFunctionsFromZipLibraryFile(path);
            else if (Path.GetExtension(path).ToLower() == ".lzh")
                fWAFFs = GetFilePathWithArchiveFunctionsFromLzhLibraryFile(path);
            else
                fWAFFs.AppendFilePathWithArchiveFunction(filePathWithArchiveFunction);
            return fWAFFs;
        }

        /// <summary>
        /// Concatenates the expansion of each item in input order; a null expansion, given for a
        /// Susie archive no plugin supports, is skipped.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFWAFFsFromFWAFFsWithFolderArchive(
            FilePathWithArchiveFunctions filePathWithArchiveFunctions, SusieCenterControl susieCenterControl,
            bool saikiFlag)
        {
            var fWAFFs = new FilePathWithArchiveFunctions();

            foreach (FilePathWithArchiveFunction filePathWithArchiveFunction in filePathWithArchiveFunctions)
            {
                FilePathWithArchiveFunctions fWAFFsItems =
                    GetFWAFFsFromFWAFFWithFolderArchive(filePathWithArchiveFunction,
                        susieCenterControl, saikiFlag);
                if (fWAFFsItems != null)
                    fWAFFs.AddRange(fWAFFsItems);
            }

            return fWAFFs;
        }

        /// <summary>
        /// Lists the direct subfolders of a disk folder, as ArchiveFolder items of size 0, or of an
        /// archive folder. For disk folders an exception returns what was gathered so far, which is
        /// empty when GetDirectories itself fails.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFPWAFsFromFPWAFFolderWithFolder(
            FilePathWithArchiveFunction filePathWithArchiveFunction, SusieCenterControl susieCenterControl)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            if (filePathWithArchiveFunction.LibraryPath == null)
            {
                var directoryInfo = new DirectoryInfo(filePathWithArchiveFunction.Path);
                try
                {
                    foreach (DirectoryInfo item in directoryInfo.GetDirectories())
                    {
                        var fPWAF = new FilePathWithArchiveFunction();
                        fPWAF.Path = item.FullName;
                        fPWAF.FileSize = 0;
                        fPWAF.LibraryPath = null;
                        fPWAF.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                        filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(fPWAF);
                    }
                }
                catch
                {
                    return filePathWithArchiveFunctions;
                }
            }
            else
            {
                // In an archive the whole archive is relisted, then filtered to this folder's
                // subfolders only.
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctionsFromLibraryFile(susieCenterControl,
                        filePathWithArchiveFunction.LibraryPath);
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder(filePathWithArchiveFunctions,
                        filePathWithArchiveFunction.Path, FileFolderEnum.Folder);
            }
            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Lists the direct files of a disk folder, with sizes from FileInfo.Length, or of an
        /// archive folder. For disk folders an exception returns what was gathered so far.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFPWAFsFromFPWAFFolderWithFile(
            FilePathWithArchiveFunction filePathWithArchiveFunction, SusieCenterControl susieCenterControl)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            if (filePathWithArchiveFunction.LibraryPath == null)
            {
                var directoryInfo = new DirectoryInfo(filePathWithArchiveFunction.Path);
                try
                {
                    foreach (FileInfo item in directoryInfo.GetFiles())
                    {
                        var fPWAF = new FilePathWithArchiveFunction();
                        fPWAF.Path = item.FullName;
                        fPWAF.FileSize = item.Length;
                        fPWAF.LibraryPath = null;
                        fPWAF.TTFACCFileType = TTFACCFileType.ArchiveFile;
                        filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(fPWAF);
                    }
                }
                catch
                {
                    return filePathWithArchiveFunctions;
                }
            }
            else
            {
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctionsFromLibraryFile(susieCenterControl,
                        filePathWithArchiveFunction.LibraryPath);
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder(filePathWithArchiveFunctions,
                        filePathWithArchiveFunction.Path, FileFolderEnum.File);
            }
            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Lists the direct files, the direct subfolders or both, as the flags ask, of a disk folder
        /// or of an archive folder. On disk the files come before the subfolders.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFPWAFsFromFPWAFFolderWithFileFolder(
            FilePathWithArchiveFunction filePathWithArchiveFunction, SusieCenterControl susieCenterControl,
            FileFolderEnum fileFolderEnum)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            if (filePathWithArchiveFunction.LibraryPath == null)
            {
                var directoryInfo = new DirectoryInfo(filePathWithArchiveFunction.Path);
                // With both flags set, the files come first, then the subfolders, each from its
                // own directory read.
                if ((fileFolderEnum & FileFolderEnum.File) == FileFolderEnum.File)
                    filePathWithArchiveFunctions.AddRange(GetFPWAFsFromFPWAFFolderWithFile(
                        filePathWithArchiveFunction, susieCenterControl));
                if ((fileFolderEnum & FileFolderEnum.Folder) == FileFolderEnum.Folder)
                    filePathWithArchiveFunctions.AddRange(GetFPWAFsFromFPWAFFolderWithFolder(
                        filePathWithArchiveFunction, susieCenterControl));
            }
            else
            {
                // In an archive one listing is filtered with the caller's flags, so the archive's
                // own order is kept.
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctionsFromLibraryFile(susieCenterControl,
                        filePathWithArchiveFunction.LibraryPath);
                filePathWithArchiveFunctions =
                    GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder(filePathWithArchiveFunctions,
                        filePathWithArchiveFunction.Path, fileFolderEnum);
            }
            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// One item per path, in input order; a path that is neither a file nor a directory gives
        /// null from GetFilePathWithArchiveFunctionFromPath, and that null is passed to the list as
        /// it is.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromPaths(string[] paths)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            foreach (string path in paths)
                filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(
                    GetFilePathWithArchiveFunctionFromPath(path));

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Direct files of a disk folder with name and write time but no FileSize. A bad path or an
        /// unreadable folder gives null rather than an empty list, so callers must tell the two
        /// apart.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromDirectoryPath(string path)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            DirectoryInfo pathDirectoryInfo;
            try
            {
                pathDirectoryInfo = new DirectoryInfo(path);
            }
            catch
            {
                return null;
            }
            FileInfo[] items;
            try
            {
                items = pathDirectoryInfo.GetFiles();
                foreach (FileInfo item in items)
                {
                    var itemFPWAF = new FilePathWithArchiveFunction();
                    itemFPWAF.Path = item.FullName;
                    itemFPWAF.FileName = item.Name;
                    itemFPWAF.TTFACCFileType = TTFACCFileType.ArchiveFile;
                    itemFPWAF.WriteTime = item.LastWriteTime;
                    filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(itemFPWAF);
                }
            }
            catch
            {
                return null;
            }

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Files are checked first, then directories; a path that is neither gives null.
        /// </summary>
        public static FilePathWithArchiveFunction GetFilePathWithArchiveFunctionFromPath(string path)
        {
            if (File.Exists(path))
                return GetFilePathWithArchiveFunctionFromFilePath(path);
            
            return Directory.Exists(path) ? GetFilePathWithArchiveFunctionFromDirectoryPath(path) : null;
        }

        /// <summary>
        /// Path, name and type are set even when FileInfo fails; size and write time then keep
        /// their defaults.
        /// </summary>
        public static FilePathWithArchiveFunction GetFilePathWithArchiveFunctionFromFilePath(string path)
        {
            var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
            try
            {
                var fileInfo = new FileInfo(path);
                filePathWithArchiveFunction.FileSize = fileInfo.Length;
                filePathWithArchiveFunction.WriteTime = fileInfo.LastWriteTime;
            }
            catch
            {
            }
            filePathWithArchiveFunction.Path = path;
            filePathWithArchiveFunction.FileName = Path.GetFileName(path);
            filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFile;
            return filePathWithArchiveFunction;
        }

        /// <summary>
        /// Folder items get no FileSize; the write time is set only when the directory exists and
        /// can be read.
        /// </summary>
        public static FilePathWithArchiveFunction GetFilePathWithArchiveFunctionFromDirectoryPath(string path)
        {
            var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
            try
            {
                if (Directory.Exists(path))
                {
                    var directoryInfo = new DirectoryInfo(path);
                    filePathWithArchiveFunction.WriteTime = directoryInfo.LastWriteTime;
                }
            }
            catch
            {
            }
            filePathWithArchiveFunction.Path = path;
            filePathWithArchiveFunction.FileName = Path.GetFileName(path);
            filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFolder;
            return filePathWithArchiveFunction;
        }

        /// <summary>
        /// Picks the lister by extension. The Susie plugins are tried first, and only when a
        /// control is given; then .zip, .lzh and .rar. Any other extension gives null.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromLibraryFile(
            SusieCenterControl susieCenterControl, string libraryFile)
        {
            if (susieCenterControl != null &&
                StaticFunctions.CheckExtension(Path.GetExtension(libraryFile), susieCenterControl.archiveExtensions))
                return GetFilePathWithArchiveFunctionsFromSusieArchiveLibraryFile(libraryFile, susieCenterControl);
            if (Path.GetExtension(libraryFile).ToLower() == ".zip")
                return GetFilePathWithArchiveFunctionsFromZipLibraryFile(libraryFile);
            if (Path.GetExtension(libraryFile).ToLower() == ".lzh")
                return GetFilePathWithArchiveFunctionsFromLzhLibraryFile(libraryFile);
            if (Path.GetExtension(libraryFile).ToLower() == ".rar")
                return GetFilePathWithArchiveFunctionsFromRarLibraryFile(libraryFile);
            return null;
        }

        /// <summary>
        /// Lists every entry of a ZIP archive in archive order. The loop runs while UnZipFindFirst
        /// and UnZipFindNext return a value other than -1, and the handle is closed once
        /// afterwards.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromZipLibraryFile(
            string libraryPath)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            // Receives each entry's header from the find calls; the values stored below are read
            // through separate calls on the handle.
            var individualInfo = default(INDIVIDUALINFO);

            IntPtr hArcData = ZIP.UnZipOpenArchive(IntPtr.Zero, libraryPath, 0);

            if (ZIP.UnZipFindFirst(hArcData, "*", ref individualInfo) != -1)
                do
                {
                    var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
                    // A 1024-character buffer for the entry name, matching the size passed to
                    // UnZipGetFileName.
                    var buff = new StringBuilder(1024);

                    uint writeTime = ZIP.UnZipGetWriteTime(hArcData);

                    // The returned seconds are counted forward from the fixed base shown; e.g.
                    // 3600 gives one hour after it.
                    filePathWithArchiveFunction.WriteTime =
                        new DateTime(1970, 1, 1, 9, 0, 0).AddSeconds(writeTime);

                    ZIP.UnZipGetFileName(hArcData, buff, 1024);

                    filePathWithArchiveFunction.LibraryPath = libraryPath;
                    filePathWithArchiveFunction.Path = buff.ToString();
                    // For folder entries such as "a/b/", GetFileName returns an empty name.
                    filePathWithArchiveFunction.FileName = Path.GetFileName(filePathWithArchiveFunction.Path);
                    filePathWithArchiveFunction.FileSize = ZIP.UnZipGetOriginalSize(hArcData);

                    // The last character of the name marks a folder: "a/b/" becomes ArchiveFolder
                    // and "a/b/c.png" ArchiveFile. An empty name would fail here.
                    if ((filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '/') ||
                        (filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '\\'))
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                    else
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFile;
                    filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(
                        filePathWithArchiveFunction);
                } while (ZIP.UnZipFindNext(hArcData, ref individualInfo) != -1);

            ZIP.UnZipCloseArchive(hArcData);

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Same walk as the ZIP listing, through the LZH library; the name is read before the time.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromLzhLibraryFile(
            string libraryPath)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            var individualInfo = default(INDIVIDUALINFO);

            IntPtr hArcData = LHA.UnlhaOpenArchive(IntPtr.Zero, libraryPath, 0);

            if (LHA.UnlhaFindFirst(hArcData, "*", ref individualInfo) != -1)
                do
                {
                    var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
                    var buff = new StringBuilder(1024);

                    LHA.UnlhaGetFileName(hArcData, buff, 1024);
                    uint writeTime = LHA.UnlhaGetWriteTime(hArcData);

                    filePathWithArchiveFunction.WriteTime =
                        new DateTime(1970, 1, 1, 9, 0, 0).AddSeconds(writeTime);

                    filePathWithArchiveFunction.LibraryPath = libraryPath;
                    filePathWithArchiveFunction.Path = buff.ToString();
                    filePathWithArchiveFunction.FileName = Path.GetFileName(filePathWithArchiveFunction.Path);
                    filePathWithArchiveFunction.FileSize = LHA.UnlhaGetOriginalSize(hArcData);

                    if ((filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '/') ||
                        (filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '\\'))
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                    else
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFile;
                    filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(
                        filePathWithArchiveFunction);
                } while (LHA.UnlhaFindNext(hArcData, ref individualInfo) != -1);

            LHA.UnlhaCloseArchive(hArcData);

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Same walk again, through the RAR library.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromRarLibraryFile(
            string libraryPath)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            var individualInfo = default(INDIVIDUALINFO);

            IntPtr hArcData = RAR.UnrarOpenArchive(IntPtr.Zero, libraryPath, 0);

            if (RAR.UnrarFindFirst(hArcData, "*", ref individualInfo) != -1)
                do
                {
                    var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
                    var buff = new StringBuilder(1024);

                    RAR.UnrarGetFileName(hArcData, buff, 1024);
                    uint writeTime = RAR.UnrarGetWriteTime(hArcData);

                    filePathWithArchiveFunction.WriteTime =
                        new DateTime(1970, 1, 1, 9, 0, 0).AddSeconds(writeTime);

                    filePathWithArchiveFunction.LibraryPath = libraryPath;
                    filePathWithArchiveFunction.Path = buff.ToString();
                    filePathWithArchiveFunction.FileName = Path.GetFileName(filePathWithArchiveFunction.Path);
                    filePathWithArchiveFunction.FileSize = RAR.UnrarGetOriginalSize(hArcData);

                    if ((filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '/') ||
                        (filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '\\'))
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                    else
                        filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFile;
                    filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(
                        filePathWithArchiveFunction);
                } while (RAR.UnrarFindNext(hArcData, ref individualInfo) != -1);

            RAR.UnrarCloseArchive(hArcData);

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// ArchiveIsSupported gives the index of the plugin that handles the file, or -1 for none,
        /// which returns null. Entries are read by index from 0 until one comes back with an empty
        /// method field. FileSize is not set; the bytes are fetched later through Position and
        /// SusieControlIndex.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctionsFromSusieArchiveLibraryFile(
            string libraryPath, SusieCenterControl susieCenterControl)
        {
            int susieControlIndex = susieCenterControl.ArchiveIsSupported(libraryPath);

            if (susieControlIndex == -1)
                return null;

            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            var susieFileInfo = default(SusieCenterControl.SusieFileInfo);

            // Opening and closing by plugin index bracket the reads; the archive state between
            // them is held on the SusieCenterControl side.
            SusieCenterControl.SOLTATORCenterControl_OpenArchiveInfoFromFile(susieControlIndex, libraryPath);

            var intI = 0;
            while (true)
            {
                SusieCenterControl.SOLTATORCenterControl_GetArchiveInfo(susieControlIndex, ref susieFileInfo, intI);
                if (susieFileInfo.method == "") break;
                var filePathWithArchiveFunction = new FilePathWithArchiveFunction();
                filePathWithArchiveFunction.WriteTime =
                    new DateTime(1970, 1, 1, 9, 0, 0).AddSeconds(susieFileInfo.timestamp);
                filePathWithArchiveFunction.LibraryPath = libraryPath;
                // path and filename are joined directly, so the path part carries its own trailing
                // separator.
                filePathWithArchiveFunction.Path = susieFileInfo.path + susieFileInfo.filename;
                filePathWithArchiveFunction.FileName = susieFileInfo.filename;
                // Position and the plugin index let GetByteFromSusieArchive fetch this entry later
                // without listing the archive again.
                filePathWithArchiveFunction.Position = susieFileInfo.position;
                filePathWithArchiveFunction.SusieControlIndex = susieControlIndex;
                filePathWithArchiveFunction.SusieArchive = true;

                if ((filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '/') ||
                    (filePathWithArchiveFunction.Path[filePathWithArchiveFunction.Path.Length - 1] == '\\'))
                    filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                else
                    filePathWithArchiveFunction.TTFACCFileType = TTFACCFileType.ArchiveFile;
                filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(filePathWithArchiveFunction);
                intI++;
            }

            SusieCenterControl.SOLTATORCenterControl_CloseArchiveInfo(susieControlIndex);

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Reads one entry into memory. Susie entries go through their plugin; other entries go by
        /// the archive's extension to the ZIP or LZH reader. RAR and other archives give null, and
        /// LibraryPath must be set for entries that are not Susie entries.
        /// </summary>
        public static byte[] GetByteFromFilePathWithArchiveFunction(
            FilePathWithArchiveFunction filePathWithArchiveFunction, SusieCenterControl susieCenterControl)
        {
            if (!filePathWithArchiveFunction.SusieArchive)
            {
                if (Path.GetExtension(filePathWithArchiveFunction.LibraryPath).ToLower() == ".zip")
                    return GetByteFromZip(filePathWithArchiveFunction);
                if (Path.GetExtension(filePathWithArchiveFunction.LibraryPath).ToLower() ==
                    ".lzh")
                    return GetByteFromLha(filePathWithArchiveFunction);
                return null;
            }
            return GetByteFromSusieArchive(filePathWithArchiveFunction, susieCenterControl);
        }

        private static byte[] GetByteFromSusieArchive(FilePathWithArchiveFunction filePathWithArchiveFunction,
            SusieCenterControl susieCenterControl)
        {
            uint position = filePathWithArchiveFunction.Position;
            string LibraryPath = filePathWithArchiveFunction.LibraryPath;
            int SOLTATORControlIndex = filePathWithArchiveFunction.SusieControlIndex;

            // SetFileData loads the entry at Position and returns its size; GetFileData then
            // copies it into an array of that size. The two calls must run in this order on the
            // same plugin index.
            uint uintRes = SusieCenterControl.SOLTATORCenterControl_SetFileData(SOLTATORControlIndex, LibraryPath, position);
            var retArr = new byte[uintRes];

            SusieCenterControl.SOLTATORCenterControl_GetFileData(SOLTATORControlIndex, retArr);

            return retArr;
        }

        /// <summary>
        /// The buffer is sized from the FileSize recorded at listing, so that value must still
        /// match the entry. The in-archive path goes through GetZipStringConv, as in the response
        /// file.
        /// </summary>
        public static byte[] GetByteFromZip(FilePathWithArchiveFunction filePathWithArchiveFunction)
        {
            int intRes = 0;
            uint uintFlag = 0;

            string zipStrConv = StaticFunctions.GetZipStringConv(filePathWithArchiveFunction.Path);
            // A FileSize of 0 gives an empty array.
            var bytes = new byte[filePathWithArchiveFunction.FileSize];
            string LibraryCommandPro = "--i \"" + filePathWithArchiveFunction.LibraryPath + "\" \"" +
                                       zipStrConv +
                                       "\"";

            ZIP.UnZipExtractMem(IntPtr.Zero, LibraryCommandPro, bytes, (uint) filePathWithArchiveFunction.FileSize,
                ref intRes,
                IntPtr.Zero, ref uintFlag);
            return bytes;
        }

        private static byte[] GetByteFromLha(FilePathWithArchiveFunction filePathWithArchiveFunction)
        {
            string InLibraryCom = filePathWithArchiveFunction.Path;
            // Sized from the listed FileSize, like the ZIP reader; the in-archive path is passed
            // unchanged.
            var bytes = new byte[filePathWithArchiveFunction.FileSize];
            string LibraryCommandPro = "-n  -jsb \"" + filePathWithArchiveFunction.LibraryPath + "\" \"" +
                                       InLibraryCom +
                                       "\"";
            LHA.UnlhaExtractMem(IntPtr.Zero, LibraryCommandPro, bytes, (uint) filePathWithArchiveFunction.FileSize,
                IntPtr.Zero,
                IntPtr.Zero, IntPtr.Zero);

            return bytes;
        }


        /// <summary>
        /// Keeps the items whose type equals the one asked for, in their original order.
        /// </summary>
        public static FilePathWithArchiveFunctions GetFPWAFsFomrFPWAFsFromTTFACCFileType(
            FilePathWithArchiveFunctions fPWAFs, TTFACCFileType tTFACCFileType)
        {
            var filePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            foreach (FilePathWithArchiveFunction filePathWithArchiveFunction in fPWAFs)
            {
                if (filePathWithArchiveFunction.TTFACCFileType == tTFACCFileType)
                    filePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(filePathWithArchiveFunction);
            }

            return filePathWithArchiveFunctions;
        }

        /// <summary>
        /// Cuts a whole-archive listing down to the direct children of folderPath, which is the
        /// in-archive folder path with its trailing separator, or null or empty for the root.
        /// Deeper entries fold into one ArchiveFolder item for their first segment. E.g. with "a/"
        /// the entries "a/x.png", "a/b/" and "a/b/y.png" give x.png and one folder "a/b/" named
        /// "b".
        /// </summary>
        public static FilePathWithArchiveFunctions GetFilePathWithArchiveFunctions_FAF_FromLibraryFolder(
            FilePathWithArchiveFunctions filePathWithArchiveFunctions, string folderPath,
            FileFolderEnum fileFolderEnum)
        {
            var returnFilePathWithArchiveFunctions = new FilePathWithArchiveFunctions();
            var hashTable = new Hashtable();
            // Null is treated as the root, so every entry matches the prefix.
            if (folderPath == null)
                folderPath = "";

            // A null listing, as given for unsupported archives, passes through as null.
            if (filePathWithArchiveFunctions == null)
                return null;

            string fileNameInside;

            int slashIndex;
            int backslashIndex;

            foreach (FilePathWithArchiveFunction filePathWithArchiveFunction in filePathWithArchiveFunctions)
            {
                // A case-insensitive prefix match; the length test leaves out the folder's own
                // entry, e.g. "a/" when folderPath is "a/".
                if (filePathWithArchiveFunction.Path.Length > folderPath.Length &&
                    filePathWithArchiveFunction.Path.Substring(0, folderPath.Length).ToLower() ==
                    folderPath.ToLower())
                {
                    fileNameInside = filePathWithArchiveFunction.Path.Substring(folderPath.Length);

                    // Only the first separator after the prefix counts, giving the first segment
                    // below folderPath. '/' is preferred even when a backslash comes earlier, so
                    // "b\c/d" gives "b\c/".
                    slashIndex = fileNameInside.IndexOf('/');
                    backslashIndex = fileNameInside.IndexOf('\\');

                    string relativePath;

                    if (slashIndex != -1)
                        relativePath = fileNameInside.Substring(0, slashIndex + 1);
                    else if (backslashIndex != -1)
                        relativePath = fileNameInside.Substring(0, backslashIndex + 1);
                    else
                    {
                        // A direct child is kept only when it is a file and files were asked for;
                        // a direct folder entry always ends in a separator and so goes down the
                        // folder path above.
                        if ((filePathWithArchiveFunction.TTFACCFileType == TTFACCFileType.ArchiveFile) &&
                            ((fileFolderEnum & FileFolderEnum.File) == FileFolderEnum.File))
                        {
                            // A clone, so callers that change the item do not change the full
                            // listing.
                            var fPWAF = filePathWithArchiveFunction.Clone() as FilePathWithArchiveFunction;
                            returnFilePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(fPWAF);
                        }
                        continue;
                    }

                    // Hashtable.Add throws for a segment that was already added; the catch turns
                    // that into a skip, so each subfolder appears once.
                    try
                    {
                        if ((fileFolderEnum & FileFolderEnum.Folder) == FileFolderEnum.Folder)
                        {
                            // Added before the item is built, so a duplicate jumps to the catch
                            // before anything is appended. Keys are compared with case, while the
                            // prefix match above ignores it, so "B/" and "b/" give two folders.
                            hashTable.Add(relativePath, "Exist");

                            var fPWAF = new FilePathWithArchiveFunction();
                            fPWAF.Path = folderPath + relativePath;
                            fPWAF.TTFACCFileType = TTFACCFileType.ArchiveFolder;
                            // The folder name without its trailing separator, e.g. "b/" gives "b".
                            fPWAF.FileName = relativePath.Substring(0, relativePath.Length - 1);
                            fPWAF.LibraryPath =
                                filePathWithArchiveFunction.LibraryPath;
                            // The write time comes from the first entry seen under that subfolder.
                            fPWAF.WriteTime = filePathWithArchiveFunction.WriteTime;

                            returnFilePathWithArchiveFunctions.AppendFilePathWithArchiveFunction(fPWAF);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return returnFilePathWithArchiveFunctions;
        }

        /// <summary>
        /// Returns the part up to and including the last separator, or null if there is none. '/'
        /// is tried first, so "x\y/z" gives "x\y/".
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            int slashIndex = path.LastIndexOf('/');

            if (slashIndex != -1)
                return path.Substring(0, slashIndex + 1);
            int backslashIndex = path.LastIndexOf('\\');
            if (backslashIndex != -1)
                return path.Substring(0, backslashIndex + 1);
            return null;
        }

        /// <summary>
        /// Bit flags, so File | Folder (value 3) asks for both kinds.
        /// </summary>
        [Flags]
        public enum FileFolderEnum
        {
            File = 1,
            Folder = 2
        }
    }
}
