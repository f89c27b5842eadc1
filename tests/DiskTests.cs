/*
 * Checks FilePathControl on plain disk items: turning paths into items, listing a folder's files
 * and subfolders, filtering by type and copying. The constructor builds folder under tempFolder
 * with one.txt ("one"), two.txt ("two!") and sub/inner.txt ("inner"). xUnit makes a new instance
 * for each test, so every test starts from this same tree. The listing calls pass null for the
 * SusieCenterControl.
 */
using System;
using System.IO;
using System.Linq;

using SOLTATOR.CommonClass;
using SOLTATOR.SusieControl;
using Xunit;

namespace SOLTATOR.FPWAF.Tests
{
    public class DiskTests : TempFolderTest
    {
        private readonly string folder;

        public DiskTests()
        {
            folder = Path.Combine(tempFolder, "folder");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "one.txt"), "one");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "two!");
            File.WriteAllText(Path.Combine(folder, "sub", "inner.txt"), "inner");
        }

        /// <summary>
        /// Compares file names only, so full temp paths do not enter the expected arrays.
        /// </summary>
        private static string[] Names(FilePathWithArchiveFunctions fPWAFs)
        {
            return fPWAFs.Cast<FilePathWithArchiveFunction>().Select(item => Path.GetFileName(item.Path))
                .OrderBy(name => name).ToArray();
        }

        [Fact]
        public void ItemsFromPaths()
        {
            FilePathWithArchiveFunctions items = FilePathControl.GetFilePathWithArchiveFunctionsFromPaths(
                new[] { Path.Combine(folder, "two.txt"), folder, Path.Combine(folder, "missing") });

            // A missing path still takes a slot, as null. This keeps the result in the input's
            // order and count: three paths give Count 3, with items[2] null.
            Assert.Equal(3, items.Count);
            Assert.Equal(TTFACCFileType.ArchiveFile, items[0].TTFACCFileType);
            Assert.Equal("two.txt", items[0].FileName);
            // 4 is the byte length of "two!".
            Assert.Equal(4, items[0].FileSize);
            Assert.Equal(TTFACCFileType.ArchiveFolder, items[1].TTFACCFileType);
            Assert.Equal("folder", items[1].FileName);
            Assert.Null(items[2]);
        }

        [Fact]
        public void ListDiskFolder()
        {
            FilePathWithArchiveFunction item = FilePathControl.GetFilePathWithArchiveFunctionFromPath(folder);

            FilePathWithArchiveFunctions files = FilePathControl.GetFPWAFsFromFPWAFFolderWithFile(item, null);
            FilePathWithArchiveFunctions folders = FilePathControl.GetFPWAFsFromFPWAFFolderWithFolder(item, null);

            Assert.Equal(new[] { "one.txt", "two.txt" }, Names(files));
            Assert.All(files.Cast<FilePathWithArchiveFunction>(), file =>
                Assert.Equal(TTFACCFileType.ArchiveFile, file.TTFACCFileType));
            // Disk items carry no LibraryPath; archive items carry the archive's path there.
            Assert.Null(files[0].LibraryPath);
            Assert.Equal(new[] { "sub" }, Names(folders));
            Assert.Equal(TTFACCFileType.ArchiveFolder, folders[0].TTFACCFileType);
            // The directory-path listing gives files only, without sub. A folder that does not
            // exist gives null rather than an empty list.
            Assert.Equal(new[] { "one.txt", "two.txt" },
                Names(FilePathControl.GetFilePathWithArchiveFunctionsFromDirectoryPath(folder)));
            Assert.Null(FilePathControl.GetFilePathWithArchiveFunctionsFromDirectoryPath(
                Path.Combine(folder, "missing")));
        }

        [Fact]
        public void ListDiskFolderWithFileFolderGivesFilesAndSubfolders()
        {
            FilePathWithArchiveFunction item = FilePathControl.GetFilePathWithArchiveFunctionFromPath(folder);

            FilePathWithArchiveFunctions items = FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(item, null,
                FilePathControl.FileFolderEnum.File | FilePathControl.FileFolderEnum.Folder);

            // With both flags set, files and subfolders come in one list; "sub" sorts between the
            // two text files.
            Assert.Equal(new[] { "one.txt", "sub", "two.txt" }, Names(items));
        }

        [Fact]
        public void FilterByType()
        {
            FilePathWithArchiveFunctions items = FilePathControl.GetFilePathWithArchiveFunctionsFromPaths(
                new[] { Path.Combine(folder, "one.txt"), Path.Combine(folder, "sub"), Path.Combine(folder, "two.txt") });

            // Only items of the given type are kept, so the sub folder among the three inputs is
            // dropped.
            FilePathWithArchiveFunctions files =
                FilePathControl.GetFPWAFsFomrFPWAFsFromTTFACCFileType(items, TTFACCFileType.ArchiveFile);

            Assert.Equal(new[] { "one.txt", "two.txt" }, Names(files));
        }

        [Fact]
        public void CopyDiskFileAndFolder()
        {
            string copyFolder = Path.Combine(tempFolder, "copy");
            FilePathWithArchiveFunctions items = FilePathControl.GetFilePathWithArchiveFunctionsFromPaths(
                new[] { Path.Combine(folder, "one.txt"), Path.Combine(folder, "sub") });

            // copyFolder is not created beforehand, so the copy must make it. The folder sub is
            // copied together with its contents.
            FilePathControl.FileCopyFromfPWAF(copyFolder, items, new SusieCenterControl(), IntPtr.Zero);

            Assert.Equal("one", File.ReadAllText(Path.Combine(copyFolder, "one.txt")));
            Assert.Equal("inner", File.ReadAllText(Path.Combine(copyFolder, "sub", "inner.txt")));
        }
    }
}
