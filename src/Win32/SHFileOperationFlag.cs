namespace SOLTATOR.Win32
{
    /// <summary>
    /// The shell file operations, with their Win32 values.
    /// </summary>
    public enum SHFileOperationFlag
    {
        FO_COPY = 2
    }
}
