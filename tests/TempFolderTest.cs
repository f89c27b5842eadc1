using System;
using System.IO;

namespace SOLTATOR.FPWAF.Tests
{
    /// <summary>
    /// Gives each test a new empty folder, deleted afterwards, and the path of the test data.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected TempFolderTest()
        {
            Directory.CreateDirectory(tempFolder);
        }

        protected static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        public void Dispose()
        {
            Directory.Delete(tempFolder, true);
        }
    }
}
