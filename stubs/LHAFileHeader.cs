// Stand-in for the Windows archiver DLL UNLHA32: the start of liblhasa's LHAFileHeader, up to the
// time stamp.

using System;
using System.Runtime.InteropServices;

namespace SOLTATOR.Compress.LCTP
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct LHAFileHeader
    {
        public uint _refcount;
        public IntPtr _next;
        public IntPtr path;
        public IntPtr filename;
        public IntPtr symlink_target;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string compress_method;
        public UIntPtr compressed_length;
        public UIntPtr length;
        public byte header_level;
        public byte os_type;
        public ushort crc;
        public uint timestamp;
    }
}
