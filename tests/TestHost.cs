using DallaTor.Common;
using System.Configuration;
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

        public static string StubsFolder => Path.Combine(ProgramFolder, "..", "stubs");

        /// <summary>
        /// The program's settings file, as the program opens it
        /// </summary>
        public static ConfigurationLoader LoadSettings()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(ProgramFolder, "settings.xml") };
            return new ConfigurationLoader(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
        }

        public static void ResetSyncFile()
        {
            File.Delete(Path.Combine(ProgramFolder, "SyncFile.db"));
        }
    }
}

namespace DallaTor.Tests
{
    /// <summary>
    /// The Dentrix database stand-in, loaded afresh, and the connection detail stored as the plug-in stores it
    /// </summary>
    public class DentrixDatabase
    {
        public DentrixDatabase()
        {
            Reload();
            var settings = TestHost.LoadSettings();
            settings.SaveSetting("ConnString", string.Empty);
            new DallaTor.Dentrix.DAO.DentrixDataAccessor(settings).GenConnection().Dispose();
        }

        /// <summary>The stand-in's practice data, loaded afresh</summary>
        public static void Reload()
        {
            var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(TestHost.StubsFolder, "dentrix-db", "start.sh")) { UseShellExecute = false });
            start.WaitForExit();
            Assert.Equal(0, start.ExitCode);
        }
    }
}
