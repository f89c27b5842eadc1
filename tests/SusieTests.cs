/*
 * Tests that an archive read through SusieCenterControl can be listed, read and copied by
 * FilePathControl, all using one SusieCenterControl instance. Each test lists x.tar again through
 * Entries() rather than sharing a listing. The copy test attaches handlers to FilePathControl's
 * static copy events and detaches them in a finally block, so a throwing copy cannot leave
 * handlers attached for later tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

using SOLTATOR.SusieControl;
using Xunit;

namespace SOLTATOR.FPWAF.Tests
{
    public class SusieTests : TempFolderTest
    {
        private readonly SusieCenterControl susieCenterControl = new SusieCenterControl();

        /// <summary>
        /// The listing keeps archive order, so index 1 is "sub/inner.txt" in every test below.
        /// </summary>
        private FilePathWithArchiveFunctions Entries()
        {
            return FilePathControl.GetFilePathWithArchiveFunctionsFromLibraryFile(susieCenterControl, Data("x.tar"));
        }

        [Fact]
        public void ListSusieArchive()
        {
            FilePathWithArchiveFunctions entries = Entries();

            Assert.Equal(new[] { "top.txt", "sub/inner.txt", "..\\evil.txt" },
                entries.Cast<FilePathWithArchiveFunction>().Select(item => item.Path));
            Assert.Equal("inner.txt", entries[1].FileName);
            Assert.Equal(1u, entries[1].Position);
            Assert.True(entries[1].SusieArchive);
            Assert.Equal(Data("x.tar"), entries[1].LibraryPath);
            // Asking for x.zip as an archive gives null rather than an empty listing.
            Assert.Null(FilePathControl.GetFilePathWithArchiveFunctionsFromSusieArchiveLibraryFile(Data("x.zip"),
                susieCenterControl));
        }

        [Fact]
        public void ReadSusieEntry()
        {
            Assert.Equal("inner file text\n", Encoding.ASCII.GetString(
                FilePathControl.GetByteFromFilePathWithArchiveFunction(Entries()[1], susieCenterControl)));
        }

        [Fact]
        public void CopySusieEntriesInsideFolderOnly()
        {
            string copyFolder = Path.Combine(tempFolder, "copy");
            Directory.CreateDirectory(copyFolder);
            var succeeded = new ArrayList();
            var failed = new ArrayList();
            FilePathControl.FileCopySusieDelegate onSuccess = fPWAF => succeeded.Add(fPWAF.Path);
            FilePathControl.FileCopySusieDelegate onFail = fPWAF => failed.Add(fPWAF.Path);
            FilePathControl.FileCopySusieSuccess += onSuccess;
            FilePathControl.FileCopySusieFail += onFail;
            try
            {
                FilePathControl.FileCopyFromfPWAF(copyFolder, Entries(), susieCenterControl, IntPtr.Zero);
            }
            finally
            {
                FilePathControl.FileCopySusieSuccess -= onSuccess;
                FilePathControl.FileCopySusieFail -= onFail;
            }

            Assert.Equal(new[] { "top.txt", "sub/inner.txt" }, succeeded.ToArray());
            // The "..\\" entry is reported as failed instead of being written outside copyFolder.
            Assert.Equal(new[] { "..\\evil.txt" }, failed.ToArray());
            // Copies are flattened to the file name, so "sub/inner.txt" lands at
            // copyFolder/inner.txt with no sub folder.
            Assert.Equal("inner file text\n", File.ReadAllText(Path.Combine(copyFolder, "inner.txt")));
            // tempFolder holds only copyFolder, so no copy escaped one level up.
            Assert.Equal(new[] { copyFolder }, Directory.GetFileSystemEntries(tempFolder));
        }
    }
}
