// Stand-in for the Susie plug-in host: the native host and its .spi plug-ins do not run here, so
// this one hosts a single archive plug-in of its own, index 0, for tar archives read with
// SharpCompress.

using System;
using System.Collections;
using System.IO;

using SharpCompress.Archives.Tar;

namespace SOLTATOR.SusieControl
{
    public class SusieCenterControl
    {
        /// <summary>
        /// One file of an archive, as a plug-in lists it. An empty method marks the end of the list.
        /// </summary>
        public struct SusieFileInfo
        {
            public string method;
            public uint position;
            public uint timestamp;
            public string path;
            public string filename;
        }

        /// <summary>
        /// The extensions that the loaded archive plug-ins accept.
        /// </summary>
        public string[] archiveExtensions = { ".tar" };

        private static Hashtable archiveInfos = new Hashtable();

        private static Hashtable fileDatas = new Hashtable();

        /// <summary>
        /// The index of the plug-in that reads the file, or -1 when none does.
        /// </summary>
        public int ArchiveIsSupported(string path)
        {
            return TarArchive.IsTarFile(path) ? 0 : -1;
        }

        public static void SOLTATORCenterControl_OpenArchiveInfoFromFile(int index, string path)
        {
            var infos = new ArrayList();
            using (TarArchive tarArchive = TarArchive.Open(path))
            {
                foreach (TarArchiveEntry entry in Files(tarArchive))
                {
                    var info = new SusieFileInfo();
                    int nameIndex = entry.Key.LastIndexOf('/') + 1;
                    info.method = "tar";
                    info.position = (uint) infos.Count;
                    info.timestamp = (uint) (entry.LastModifiedTime.Value.ToUniversalTime() -
                                             new DateTime(1970, 1, 1)).TotalSeconds;
                    info.path = entry.Key.Substring(0, nameIndex);
                    info.filename = entry.Key.Substring(nameIndex);
                    infos.Add(info);
                }
            }
            archiveInfos[index] = infos;
        }

        public static void SOLTATORCenterControl_GetArchiveInfo(int index, ref SusieFileInfo info, int i)
        {
            var infos = (ArrayList) archiveInfos[index];
            if (i < infos.Count)
                info = (SusieFileInfo) infos[i];
            else
                info.method = "";
        }

        public static void SOLTATORCenterControl_CloseArchiveInfo(int index)
        {
            archiveInfos.Remove(index);
        }

        /// <summary>
        /// Reads file number position of the archive and answers its length; GetFileData then
        /// hands its bytes.
        /// </summary>
        public static uint SOLTATORCenterControl_SetFileData(int index, string path, uint position)
        {
            using (TarArchive tarArchive = TarArchive.Open(path))
            {
                var entry = (TarArchiveEntry) Files(tarArchive)[(int) position];
                var stream = new MemoryStream();
                using (Stream entryStream = entry.OpenEntryStream())
                    entryStream.CopyTo(stream);
                fileDatas[index] = stream.ToArray();
                return (uint) stream.Length;
            }
        }

        public static void SOLTATORCenterControl_GetFileData(int index, byte[] buffer)
        {
            ((byte[]) fileDatas[index]).CopyTo(buffer, 0);
        }

        private static ArrayList Files(TarArchive tarArchive)
        {
            var files = new ArrayList();
            foreach (TarArchiveEntry entry in tarArchive.Entries)
            {
                if (!entry.IsDirectory)
                    files.Add(entry);
            }
            return files;
        }
    }
}
