namespace SOLTATOR.CommonClass
{
    /// <summary>
    /// Whether an item is a file or a folder, on disk or inside an archive.
    /// </summary>
    public enum TTFACCFileType
    {
        ArchiveFile,
        ArchiveFolder
    }
}
