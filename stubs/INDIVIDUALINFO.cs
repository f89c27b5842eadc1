// Stand-in for the Windows archiver DLLs (UNZIP32, UNLHA32, UNRAR32): the record that FindFirst
// and FindNext fill there; the stand-in answers through the Get calls instead.

namespace SOLTATOR.Compress.LCTP
{
    public struct INDIVIDUALINFO
    {
    }
}
