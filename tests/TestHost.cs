using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DallaTor.Tests
{
    /// <summary>
    /// The program's folder as the program sees it: beside the process image
    /// </summary>
    public static class TestHost
    {
        public static string ProgramFolder => Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        public static void ResetSyncFile()
        {
            File.Delete(Path.Combine(ProgramFolder, "SyncFile.db"));
        }
    }
}
