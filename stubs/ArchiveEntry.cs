// Stand-in for the Windows archiver DLLs (UNZIP32, UNLHA32, UNRAR32): one entry of an archive.

namespace SOLTATOR.Compress.LCTP
{
    /// <summary>
    /// Name uses '/' between folders and ends in '/' for a folder record. Data is only read for
    /// the entries that an extraction asks for.
    /// </summary>
    internal class ArchiveEntry
    {
        public string Name;

        public uint WriteTime;

        public long Size;

        public byte[] Data;
    }
}
