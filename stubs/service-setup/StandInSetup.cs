// Stand-in for DallaTor's interactive set-up (DallaTor.exe -a), which needs a user at a Windows
// desktop: Mono reports every session as non-interactive, so the set-up cannot run here. This stores
// what the set-up stores, through the program's own code, in the settings file beside the process
// image: the Dentrix connection detail as DentrixDataAccessor stores it, and ClinicID<n> for each
// Dentrix practice, mapped in order to the connector keys given (as the mapping dialog would).
// Run it on the program's copy of the Mono runtime (build/mono): the process image is the entropy
// of the stored connection detail.
using DallaTor.Common;
using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using DallaTor.Data.Objects;
using DallaTor.Dentrix.DAO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class StandInSetup
{
    static int Main(string[] connectorKeys)
    {
        var folder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        var map = new ExeConfigurationFileMap { ExeConfigFilename = Directory.GetFiles(folder, "settings*.xml").First() };
        var settings = new ConfigurationLoader(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));

        settings.SaveSetting("ConnString", string.Empty);
        new DentrixDataAccessor(settings).GenConnection().Dispose();

        var practices = new DallaTor.Dentrix.Dentrix().GetPractice().FromJson<ApiResponse>();
        if (!practices.WasSuccessful)
        {
            Console.Error.WriteLine(practices.Error);
            return 1;
        }
        var clinics = practices.Results.FromJson<List<PracticeRecord>>();
        if (clinics.Count == 0 || clinics.Count > connectorKeys.Length)
        {
            Console.Error.WriteLine($"{clinics.Count} clinics need as many connector keys; {connectorKeys.Length} given");
            return 2;
        }
        for (int i = 0; i < clinics.Count; i++)
        {
            settings.SaveSetting($"ClinicID{clinics[i].PracticeID}", connectorKeys[i]);
            Console.WriteLine($"{clinics[i].Name}: ClinicID{clinics[i].PracticeID} = {connectorKeys[i]}");
        }
        return 0;
    }
}
