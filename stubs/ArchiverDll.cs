// Stand-in for the Windows archiver DLLs (UNZIP32, UNLHA32, UNRAR32) that ZIP, LHA and RAR bind:
// zip and rar are read with SharpCompress, lzh with Debian's liblhasa.

using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using SharpCompress.Archives;

namespace SOLTATOR.Compress.LCTP
{
    /// <summary>
    /// The work that ZIP, LHA and RAR hand on to, for one format: "zip", "lzh" or "rar".
    /// </summary>
    internal class ArchiverDll
    {
        private const string Lhasa = "liblhasa.so.0";

        [DllImport(Lhasa)]
        private static extern IntPtr lha_input_stream_from(string filename);

        [DllImport(Lhasa)]
        private static extern IntPtr lha_reader_new(IntPtr stream);

        [DllImport(Lhasa)]
        private static extern IntPtr lha_reader_next_file(IntPtr reader);

        [DllImport(Lhasa)]
        private static extern UIntPtr lha_reader_read(IntPtr reader, byte[] buf, UIntPtr bufLen);

        [DllImport(Lhasa)]
        private static extern void lha_reader_free(IntPtr reader);

        [DllImport(Lhasa)]
        private static extern void lha_input_stream_free(IntPtr stream);

        private static Hashtable listings = new Hashtable();

        private static int lastHandle;

        private string format;

        public ArchiverDll(string format)
        {
            this.format = format;
        }

        /// <summary>
        /// A handle to the archive's list of entries, or IntPtr.Zero when it can't be read.
        /// </summary>
        public IntPtr OpenArchive(string archive)
        {
            ArrayList entries = ReadEntries(archive, null);
            if (entries == null)
                return IntPtr.Zero;
            var listing = new ArchiveListing();
            listing.Entries = entries;
            lock (listings)
            {
                var handle = new IntPtr(++lastHandle);
                listings[handle] = listing;
                return handle;
            }
        }

        public int FindFirst(IntPtr handle, string spec)
        {
            var listing = (ArchiveListing) listings[handle];
            if (listing == null)
                return -1;
            listing.Spec = SpecRegex(spec);
            listing.Index = -1;
            return FindNext(handle);
        }

        public int FindNext(IntPtr handle)
        {
            var listing = (ArchiveListing) listings[handle];
            while (++listing.Index < listing.Entries.Count)
            {
                if (listing.Spec.IsMatch(listing.Current.Name))
                    return 0;
            }
            return -1;
        }

        /// <summary>
        /// Appends the whole name with no length limit, where the archiver DLLs' GetFileName calls
        /// write at most the size that their caller passes.
        /// </summary>
        public void GetFileName(IntPtr handle, StringBuilder buffer)
        {
            buffer.Append(((ArchiveListing) listings[handle]).Current.Name);
        }

        public uint GetWriteTime(IntPtr handle)
        {
            return ((ArchiveListing) listings[handle]).Current.WriteTime;
        }

        public long GetOriginalSize(IntPtr handle)
        {
            return ((ArchiveListing) listings[handle]).Current.Size;
        }

        public void CloseArchive(IntPtr handle)
        {
            lock (listings)
            {
                listings.Remove(handle);
            }
        }

        /// <summary>
        /// Runs switches "archive" "folder\" "@response file": every file entry that a spec of the
        /// response file matches is written into the folder under its file name alone.
        /// </summary>
        public int Command(string cmd)
        {
            // Reads only this quoted layout and ignores the switches before the first quote, where
            // the archiver DLLs parse switches that change what a command does.
            string[] parts = cmd.Split('"');
            var specs = new ArrayList();
            foreach (string line in File.ReadAllLines(parts[5].Substring(1), Encoding.GetEncoding("shift_jis")))
                specs.Add(SpecRegex(line.Trim('"')));
            ArrayList entries = ReadEntries(parts[1], specs);
            if (entries == null)
                return -1;
            foreach (ArchiveEntry entry in entries)
            {
                if (entry.Data != null)
                    File.WriteAllBytes(Path.Combine(parts[3], Path.GetFileName(entry.Name)), entry.Data);
            }
            return 0;
        }

        /// <summary>
        /// Runs switches "archive" "spec": the first file entry that the spec matches is copied into
        /// buffer, at most size bytes.
        /// </summary>
        public int ExtractMem(string cmd, byte[] buffer, uint size, out int time, out uint writeSize)
        {
            // The switches before the first quote are ignored here too; only the archive and the
            // spec are read.
            string[] parts = cmd.Split('"');
            var specs = new ArrayList();
            specs.Add(SpecRegex(parts[3]));
            ArrayList entries = ReadEntries(parts[1], specs);
            time = 0;
            writeSize = 0;
            if (entries == null)
                return -1;
            foreach (ArchiveEntry entry in entries)
            {
                if (entry.Data != null)
                {
                    writeSize = Math.Min(size, (uint) entry.Data.Length);
                    Array.Copy(entry.Data, buffer, writeSize);
                    time = (int) entry.WriteTime;
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// '*' and '?' are wildcards; in zip specs '[...]' is a set of characters too, as unzip
        /// reads it. Every other character stands for itself.
        /// </summary>
        private Regex SpecRegex(string spec)
        {
            var pattern = new StringBuilder("^");
            for (int intI = 0; intI < spec.Length; intI++)
            {
                int setEnd = format == "zip" && spec[intI] == '[' ? spec.IndexOf(']', intI + 2) : -1;
                if (spec[intI] == '*')
                    pattern.Append(".*");
                else if (spec[intI] == '?')
                    pattern.Append('.');
                else if (setEnd != -1)
                {
                    string set = spec.Substring(intI + 1, setEnd - intI - 1);
                    pattern.Append('[').Append(set.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                    intI = setEnd;
                }
                else
                    pattern.Append(Regex.Escape(spec[intI].ToString()));
            }
            return new Regex(pattern.Append('$').ToString(), RegexOptions.Singleline);
        }

        /// <summary>
        /// Lists the archive's entries, reading the data of each file entry that one of specs
        /// matches. Null when the archive can't be read.
        /// </summary>
        private ArrayList ReadEntries(string archive, ArrayList specs)
        {
            try
            {
                return format == "lzh" ? ReadLzhEntries(archive, specs) : ReadSharpCompressEntries(archive, specs);
            }
            catch
            {
                return null;
            }
        }

        private static ArrayList ReadSharpCompressEntries(string archive, ArrayList specs)
        {
            var entries = new ArrayList();
            using (IArchive iArchive = ArchiveFactory.Open(archive))
            {
                foreach (IArchiveEntry item in iArchive.Entries)
                {
                    var entry = new ArchiveEntry();
                    entry.Name = item.Key.Replace('\\', '/');
                    if (item.IsDirectory && !entry.Name.EndsWith("/"))
                        entry.Name = entry.Name + '/';
                    entry.WriteTime = (uint) (item.LastModifiedTime.Value.ToUniversalTime() -
                                              new DateTime(1970, 1, 1)).TotalSeconds;
                    entry.Size = item.Size;
                    if (IsWanted(specs, entry.Name))
                    {
                        var stream = new MemoryStream();
                        using (Stream entryStream = item.OpenEntryStream())
                            entryStream.CopyTo(stream);
                        entry.Data = stream.ToArray();
                    }
                    entries.Add(entry);
                }
            }
            return entries;
        }

        private static ArrayList ReadLzhEntries(string archive, ArrayList specs)
        {
            IntPtr stream = lha_input_stream_from(archive);
            if (stream == IntPtr.Zero)
                return null;
            IntPtr reader = lha_reader_new(stream);
            var entries = new ArrayList();
            IntPtr headerPtr;
            while ((headerPtr = lha_reader_next_file(reader)) != IntPtr.Zero)
            {
                var header = (LHAFileHeader) Marshal.PtrToStructure(headerPtr, typeof(LHAFileHeader));
                var entry = new ArchiveEntry();
                entry.Name = Marshal.PtrToStringAnsi(header.path) + Marshal.PtrToStringAnsi(header.filename);
                entry.WriteTime = header.timestamp;
                entry.Size = (long) header.length;
                if (IsWanted(specs, entry.Name))
                {
                    var data = new MemoryStream();
                    var buffer = new byte[65536];
                    int read;
                    while ((read = (int) lha_reader_read(reader, buffer, (UIntPtr) buffer.Length)) > 0)
                        data.Write(buffer, 0, read);
                    entry.Data = data.ToArray();
                }
                entries.Add(entry);
            }
            lha_reader_free(reader);
            lha_input_stream_free(stream);
            return entries;
        }

        /// <summary>
        /// True for a file entry (not a folder record) that one of specs matches.
        /// </summary>
        private static bool IsWanted(ArrayList specs, string name)
        {
            if (specs == null || name.EndsWith("/"))
                return false;
            foreach (Regex spec in specs)
            {
                if (spec.IsMatch(name))
                    return true;
            }
            return false;
        }
    }
}
