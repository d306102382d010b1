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
