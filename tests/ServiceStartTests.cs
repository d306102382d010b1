using DallaTor.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace DallaTor.Tests
{
    public class ServiceStartTests
    {
        private static int Run(string command)
        {
            var process = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(TestHost.StubsFolder, "service.sh")}\" {command}") { UseShellExecute = false });
            process.WaitForExit();
            return process.ExitCode;
        }

        private static Dictionary<string, object> Held(HttpClient http)
        {
            try
            {
                var all = http.GetStringAsync("http://localhost:8645/stand-in/records").Result.FromJson<Dictionary<string, object>>();
                return (Dictionary<string, object>)((Dictionary<string, object>)all["Records"])[CloudApiStandIn.Connector];
            }
            catch (AggregateException)
            {
                return new Dictionary<string, object>();
            }
        }

        [Fact]
        public void ServiceStartedAsTheReadmeSaysSyncsThePracticeToTheApi()
        {
            var log = Path.Combine(TestHost.ProgramFolder, "logs", "DallaTor.log");
            File.Delete(log);
            TestHost.ResetSyncFile();
            Engine.Settings(Engine.DefaultSettings);
            try
            {
                Assert.Equal(0, Run("start"));
                var http = new HttpClient();
                Assert.True(SpinWait.SpinUntil(() => Held(http).ContainsKey("SyncClinicalNotes"), TimeSpan.FromMinutes(3)), "no clinical notes reached the API");
                var held = Held(http);
                Assert.Equal(3, ((Dictionary<string, object>)held["AddPatient"]).Count);
                Assert.Equal(2, ((Dictionary<string, object>)held["SyncClinicalNotes"]).Count);
                Assert.Contains("Dentrix Sync Client Started", File.ReadAllText(log));
            }
            finally
            {
                Assert.Equal(0, Run("stop"));
            }
        }
    }
}
