/*
 * Checks how FilePathControl lists, browses, reads and copies the entries of the fixture archives
 * x.zip, x.lzh and x.rar. Each fixture holds top.txt and sub/inner.txt, and the zip also holds
 * a[1].txt, whose bracket tests that names with '[' still reach their own entry. Entries are taken
 * either by listing the whole archive (Entry) or by browsing from an item whose LibraryPath is the
 * archive and whose Path is left unset (ArchiveRoot), the same start that the example program
 * builds. Listing and reading pass null for the SusieCenterControl, and copies go into tempFolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using SOLTATOR.CommonClass;
using SOLTATOR.SusieControl;
using Xunit;

namespace SOLTATOR.FPWAF.Tests
{
    public class ArchiveTests : TempFolderTest
    {
        /// <summary>
        /// Sorted ordinally so the expected arrays do not depend on culture: "a[1].txt" &lt; "sub/"
        /// &lt; "sub/inner.txt" &lt; "top.txt", with "sub/" first as the shorter prefix.
        /// </summary>
        private static string[] Paths(FilePathWithArchiveFunctions fPWAFs)
        {
            return fPWAFs.Cast<FilePathWithArchiveFunction>().Select(item => item.Path).OrderBy(path => path,
                StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Single throws when the path is missing or listed twice, so a wrong name fails the test
        /// here rather than in a later assertion.
        /// </summary>
        private static FilePathWithArchiveFunction Entry(string archive, string path)
        {
            return FilePathControl.GetFilePathWithArchiveFunctionsFromLibraryFile(null, Data(archive))
                .Cast<FilePathWithArchiveFunction>().Single(item => item.Path == path);
        }

        private static FilePathWithArchiveFunction ArchiveRoot(string archive)
        {
            var item = new FilePathWithArchiveFunction();
            item.LibraryPath = Data(archive);
            return item;
        }

        [Theory]
        [InlineData("x.zip")]
        [InlineData("x.lzh")]
        [InlineData("x.rar")]
        public void ListArchive(string archive)
        {
            FilePathWithArchiveFunctions entries =
                FilePathControl.GetFilePathWithArchiveFunctionsFromLibraryFile(null, Data(archive));

            // a[1].txt is dropped before comparing so that this theory holds for every fixture
            // whether or not it has that entry; folder entries are listed with a trailing '/', as
            // "sub/".
            Assert.Equal(new[] { "sub/", "sub/inner.txt", "top.txt" }, Paths(entries).Where(path => path != "a[1].txt"));
            FilePathWithArchiveFunction inner = entries.Cast<FilePathWithArchiveFunction>()
                .Single(item => item.Path == "sub/inner.txt");
            Assert.Equal("inner.txt", inner.FileName);
            Assert.Equal(16, inner.FileSize);
            Assert.Equal(TTFACCFileType.ArchiveFile, inner.TTFACCFileType);
            Assert.Equal(Data(archive), inner.LibraryPath);
            // The expected value goes through ToUniversalTime and then moves nine hours on, so the
            // expected value itself depends on the time zone of the machine that runs the test.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 6).ToUniversalTime().AddHours(9), inner.WriteTime);
            Assert.Equal(TTFACCFileType.ArchiveFolder, entries.Cast<FilePathWithArchiveFunction>()
                .Single(item => item.Path == "sub/").TTFACCFileType);
        }

        [Fact]
        public void BrowseArchive()
        {
            FilePathControl.FileFolderEnum fileFolder =
                FilePathControl.FileFolderEnum.File | FilePathControl.FileFolderEnum.Folder;

            FilePathWithArchiveFunctions root =
                FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(ArchiveRoot("x.zip"), null, fileFolder);
            FilePathWithArchiveFunction sub = root.Cast<FilePathWithArchiveFunction>().Single(item => item.Path == "sub/");
            FilePathWithArchiveFunctions inSub =
                FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(sub, null, fileFolder);

            // Browsing the root gives only top-level items; sub/inner.txt shows up only after
            // browsing into sub/.
            Assert.Equal(new[] { "a[1].txt", "sub/", "top.txt" }, Paths(root));
            Assert.Equal(TTFACCFileType.ArchiveFolder, sub.TTFACCFileType);
            // The folder's FileName drops the trailing '/' that its Path keeps.
            Assert.Equal("sub", sub.FileName);
            Assert.Equal(new[] { "sub/inner.txt" }, Paths(inSub));
            // Going up from sub/inner.txt gives the folder item sub/, and going up from sub/ or
            // from the top-level top.txt lists the root again.
            Assert.Equal("sub/", FilePathControl.GetFPAFFromFPAFWithUpFolder(inSub[0]).Path);
            Assert.Equal(Paths(root), Paths(FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(
                FilePathControl.GetFPAFFromFPAFWithUpFolder(sub), null, fileFolder)));
            Assert.Equal(Paths(root), Paths(FilePathControl.GetFPWAFsFromFPWAFFolderWithFileFolder(
                FilePathControl.GetFPAFFromFPAFWithUpFolder(Entry("x.zip", "top.txt")), null, fileFolder)));
        }

        [Fact]
        public void GetDirectoryNameTakesSlashFirst()
        {
            // The cut comes after the last '/', with the separator kept: "x\\y/z" gives "x\\y/".
            // "z" has no separator and gives null.
            Assert.Equal("x\\y/", FilePathControl.GetDirectoryName("x\\y/z"));
            Assert.Null(FilePathControl.GetDirectoryName("z"));
        }

        [Fact]
        public void ReadEntries()
        {
            Assert.Equal("inner file text\n", Encoding.ASCII.GetString(
                FilePathControl.GetByteFromFilePathWithArchiveFunction(Entry("x.zip", "sub/inner.txt"), null)));
            // The name keeps its '[' literal: as a raw zip spec, "[1]" would be a set that matches
            // only '1', so "a[1].txt" would match "a1.txt" instead of itself.
            Assert.Equal("bracket\n", Encoding.ASCII.GetString(
                FilePathControl.GetByteFromFilePathWithArchiveFunction(Entry("x.zip", "a[1].txt"), null)));
            Assert.Equal("inner file text\n", Encoding.ASCII.GetString(
                FilePathControl.GetByteFromFilePathWithArchiveFunction(Entry("x.lzh", "sub/inner.txt"), null)));
            // The rar entry is listed but gives null bytes instead of its data.
            Assert.Null(FilePathControl.GetByteFromFilePathWithArchiveFunction(Entry("x.rar", "sub/inner.txt"), null));
        }

        [Theory]
        [InlineData("x.zip")]
        [InlineData("x.lzh")]
        [InlineData("x.rar")]
        public void CopyArchiveFilesByNameAlone(string archive)
        {
            // Both a top-level file and a file under sub/ are copied, so the test shows whether
            // the folder part of a name survives the copy.
            var entries = new FilePathWithArchiveFunctions();
            entries.AppendFilePathWithArchiveFunction(Entry(archive, "top.txt"));
            entries.AppendFilePathWithArchiveFunction(Entry(archive, "sub/inner.txt"));

            FilePathControl.FileCopyFromfPWAF(tempFolder, entries, new SusieCenterControl(), IntPtr.Zero);

            Assert.Equal("top file\n", File.ReadAllText(Path.Combine(tempFolder, "top.txt")));
            Assert.Equal("inner file text\n", File.ReadAllText(Path.Combine(tempFolder, "inner.txt")));
            Assert.False(Directory.Exists(Path.Combine(tempFolder, "sub")));
        }

        [Fact]
        public void CopyArchiveFolder()
        {
            var entries = new FilePathWithArchiveFunctions();
            // Copying the folder entry sub/ itself keeps the folder, unlike copying its file alone
            // above.
            entries.AppendFilePathWithArchiveFunction(Entry("x.zip", "sub/"));

            FilePathControl.FileCopyFromfPWAF(tempFolder, entries, new SusieCenterControl(), IntPtr.Zero);

            Assert.Equal("inner file text\n", File.ReadAllText(Path.Combine(tempFolder, "sub", "inner.txt")));
        }

        [Fact]
        public void ExpandSelection()
        {
            string folder = Path.Combine(tempFolder, "folder");
            string plain = Path.Combine(tempFolder, "plain.txt");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "one.txt"), "one");
            File.WriteAllText(plain, "plain");
            FilePathWithArchiveFunctions items =
                FilePathControl.GetFilePathWithArchiveFunctionsFromPaths(new[] { folder, Data("x.zip"), plain });

            FilePathWithArchiveFunctions expanded =
                FilePathControl.GetFWAFFsFromFWAFFsWithFolderArchive(items, new SusieCenterControl(), false);

            // The disk folder expands to its file and the plain file stays as it is. The zip
            // expands to all its entries at every depth, folders included. The disk paths begin
            // with tempFolder, so with ordinal order they come before the bare archive names
            // whenever that path starts with a character below 'a', such as '/' or a drive letter.
            Assert.Equal(new[] { Path.Combine(folder, "one.txt"), plain, "a[1].txt", "sub/", "sub/inner.txt", "top.txt" },
                Paths(expanded));
        }
    }
}
