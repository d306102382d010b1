using DallaTor.Common.Helpers;
using DallaTor.Core;
using DallaTor.Common.SyncHelper;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace DallaTor.Tests
{
    /// <summary>
    /// The cloud API stand-in on the port settings.xml names, started afresh
    /// </summary>
    public sealed class CloudApiStandIn : IDisposable
    {
        public const string Connector = "MAPLE-MAIN";
        private static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://localhost:8645") };
        private readonly Process server;

        public CloudApiStandIn(string arguments = "")
        {
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(TestHost.StubsFolder, "cloud-api", "server.py")}\" --port 8645 {arguments}") { UseShellExecute = false });
            for (int i = 0; i < 50 && !Answers(); i++)
                Thread.Sleep(100);
        }

        private static bool Answers()
        {
            try { return http.GetAsync("/stand-in/records").Result.IsSuccessStatusCode; }
            catch (AggregateException) { return false; }
        }

        private Dictionary<string, object> Part(string part)
        {
            var all = http.GetStringAsync("/stand-in/records").Result.FromJson<Dictionary<string, object>>();
            return (Dictionary<string, object>)((Dictionary<string, object>)all[part])[Connector];
        }

        /// <summary>The records held for an endpoint, by id</summary>
        public Dictionary<string, object> Records(string endpoint)
        {
            return Part("Records").TryGetValue(endpoint, out var records) ? (Dictionary<string, object>)records : new Dictionary<string, object>();
        }

        public int Received(string endpoint) => Part("Received").TryGetValue(endpoint, out var n) ? (int)n : 0;

        public int Batches(string endpoint) => Part("Batches").TryGetValue(endpoint, out var n) ? (int)n : 0;

        public object[] Deleted(string endpoint) => Part("Deleted").TryGetValue(endpoint, out var ids) ? Items(ids) : new object[0];

        public object[] Pending() => Items(((Dictionary<string, object>)ReadAll()["Pending"])[Connector]);

        /// <summary>A JSON array as the serializer reads it</summary>
        public static object[] Items(object array) => ((System.Collections.IEnumerable)array).Cast<object>().ToArray();

        public Dictionary<string, object> ReadAll() => http.GetStringAsync("/stand-in/records").Result.FromJson<Dictionary<string, object>>();

        public void QueuePatients(params object[] patients)
        {
            var body = new StringContent(new Dictionary<string, object> { { "ConnectorId", Connector }, { "Patients", patients } }.ToJson(), Encoding.UTF8, "application/json");
            Assert.True(http.PostAsync("/stand-in/pending-patients", body).Result.IsSuccessStatusCode);
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// ServiceRunner as the service builds it, its sync cycle run in the foreground
    /// </summary>
    public static class Engine
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>A ServiceRunner that reads settings.xml afresh, as a newly started service does</summary>
        public static ServiceRunner NewRunner()
        {
            typeof(ServiceRunner).GetField("configuration", Private).SetValue(null, null);
            return new ServiceRunner();
        }

        public static void Invoke(ServiceRunner runner, string method)
        {
            typeof(ServiceRunner).GetMethod(method, Private).Invoke(runner, null);
        }

        /// <summary>One sync cycle, waiting until every upload is done</summary>
        public static void Sync(ServiceRunner runner)
        {
            Invoke(runner, "DoSync");
            var batchers = (Dictionary<Common.Enums.EDataTypes, BatchSync>)typeof(ServiceRunner).GetField("batchers", Private).GetValue(runner);
            Assert.True(SpinWait.SpinUntil(() => batchers.Values.All(b => b.Finished), TimeSpan.FromSeconds(60)));
        }

        /// <summary>The settings the tests change, as the program runs with them</summary>
        public static readonly string[] DefaultSettings = { "ClinicID1", CloudApiStandIn.Connector, "SyncDataTypes", "", "BatchSize", "500" };

        public static void Settings(params string[] keyValues)
        {
            var settings = TestHost.LoadSettings();
            for (int i = 0; i < keyValues.Length; i += 2)
                settings.SaveSetting(keyValues[i], keyValues[i + 1]);
        }
    }

    public static class DentrixSql
    {
        public static void Execute(string sql)
        {
            using (var conn = new OdbcConnection(DallaTor.Dentrix.DentrixAPI.DentrixAPI.GetDentrixConnectionString()))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
