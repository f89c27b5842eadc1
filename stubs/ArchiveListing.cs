// Stand-in for the Windows archiver DLLs (UNZIP32, UNLHA32, UNRAR32): what an open handle holds.

using System.Collections;
using System.Text.RegularExpressions;

namespace SOLTATOR.Compress.LCTP
{
    /// <summary>
    /// The entries of an opened archive, the spec of the last FindFirst and the selected entry.
    /// </summary>
    internal class ArchiveListing
    {
        public ArrayList Entries;

        public Regex Spec;

        public int Index;

        public ArchiveEntry Current
        {
            get
            {
                return (ArchiveEntry) Entries[Index];
            }
        }
    }
}
