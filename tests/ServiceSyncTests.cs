using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using DallaTor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DallaTor.Tests
{
    /// <summary>
    /// ServiceRunner's sync cycle as the program joins it: the plug-in loaded by name, the real
    /// LocalDbManager, BatchSync and DataPuller, against the Dentrix and cloud API stand-ins
    /// </summary>
    public sealed class ServiceSyncTests : IClassFixture<DentrixDatabase>, IDisposable
    {
        private readonly CloudApiStandIn cloud;

        public ServiceSyncTests()
        {
            DentrixDatabase.Reload();
            TestHost.ResetSyncFile();
            cloud = new CloudApiStandIn();
            Engine.Settings(Engine.DefaultSettings);
        }

        public void Dispose()
        {
            cloud.Dispose();
            Engine.Settings(Engine.DefaultSettings);
        }

        private static void SyncOnce() => Engine.Sync(Engine.NewRunner());

        [Fact]
        public void FirstCycleUploadsEveryTypeThenOnlyWhatChanged()
        {
            DentrixSql.Execute("UPDATE admin.patient SET automodifiedtimestamp = now() WHERE patid IN (2, 3)");
            SyncOnce();

            var endpoints = new[] { "AddPatient", "AddProcedure", "InsertProvider", "AddAppointment", "AddOperatory", "SyncInsurancePayment", "SyncAdjustment",
                "SyncPatientPayment", "SyncPatientCharges", "SyncAccountAging", "SyncInsurance", "SyncInsured", "SyncClinicalNotes" };
            foreach (var endpoint in endpoints)
                Assert.True(cloud.Records(endpoint).Count > 0, endpoint);
            Assert.Equal(new[] { "1", "2", "3" }, cloud.Records("AddPatient").Keys.OrderBy(k => k));
            Assert.Equal(new[] { "2", "3", "4" }, cloud.Records("InsertProvider").Keys.OrderBy(k => k));
            var local = new LocalDbManager();
            Assert.Equal(new[] { 4 }, local.GetSyncedIds(EDataTypes.Staff));
            Assert.NotNull(local.GetLastSyncDate(EDataTypes.ClinicalNotes));
            var received = endpoints.ToDictionary(e => e, cloud.Received);

            DentrixSql.Execute("UPDATE admin.patient SET lastname = 'Ibarra-Cruz', automodifiedtimestamp = now() WHERE patid = 3");
            SyncOnce();

            foreach (var endpoint in endpoints.Where(e => e != "AddPatient"))
                Assert.Equal(received[endpoint], cloud.Received(endpoint));
            Assert.Equal(received["AddPatient"] + 1, cloud.Received("AddPatient"));
            Assert.Equal("Ibarra-Cruz", ((Dictionary<string, object>)cloud.Records("AddPatient")["3"])["lastname"]);
        }

        [Fact]
        public void LocalSyncDatesFollowTheServer()
        {
            Engine.Settings("SyncDataTypes", "1");
            SyncOnce();
            var local = new LocalDbManager();
            var ahead = DateTime.Now.AddHours(1);
            local.SetLastSyncDate(EDataTypes.Patient, ahead);
            local.SetLastSyncDate(EDataTypes.Appointment, DateTime.Now);

            Engine.Invoke(Engine.NewRunner(), "DownloadSyncDates");

            Assert.True(local.GetLastSyncDate(EDataTypes.Patient) < ahead);
            Assert.Null(local.GetLastSyncDate(EDataTypes.Appointment));
        }

        [Fact]
        public void ServerRequestedPatientsAreSavedInDentrixAndReported()
        {
            Engine.Settings("SyncDataTypes", "1");
            cloud.QueuePatients(
                new PatientDTO { rl_id = 501, firstname = "Iris", lastname = "Novak", primprovid = "DDS1", guarid = 0 },
                new PatientDTO { rl_id = 502, patid = 1, patguid = "6f1c9a52-3c57-4a11-9d0e-1c2b3a4d5e01", firstname = "Danny", lastname = "Hartley" });

            SyncOnce();

            var reported = CloudApiStandIn.Items(((Dictionary<string, object>)CloudApiStandIn.Items(cloud.ReadAll()["PatientResponses"]).Single())["Result"])
                .Cast<Dictionary<string, object>>().ToDictionary(r => (int)r["RL_ID"]);
            Assert.True((bool)reported[501]["IsSuccess"]);
            Assert.True((bool)reported[502]["IsSuccess"]);
            Assert.Equal(1, reported[502]["PMSId"]);
            var newId = (int)reported[501]["PMSId"];
            Assert.True(newId > 3);
            Assert.Empty(cloud.Pending());

            var dentrix = new DallaTor.Dentrix.Dentrix();
            Assert.Equal("Novak", dentrix.GetPatients($"{newId};{newId}").FromJson<ApiResponse>().Results.FromJson<List<Patient>>().Single().LastName);
            Assert.Equal("Danny", dentrix.GetPatients("1;1").FromJson<ApiResponse>().Results.FromJson<List<Patient>>().Single().FirstName);
        }

        [Fact]
        public void RecordsTheApiDidNotInsertAreRetriedNextCycle()
        {
            Engine.Settings("SyncDataTypes", "1", "ClinicID1", "RETIRED-KEY");
            SyncOnce();
            Assert.Empty(cloud.Records("AddPatient"));
            Assert.Equal(new[] { 1, 2, 3 }, new LocalDbManager().GetFailedIdsForResync(EDataTypes.Patient, false).OrderBy(i => i));

            Engine.Settings("ClinicID1", CloudApiStandIn.Connector);
            SyncOnce();
            Assert.Equal(new[] { "1", "2", "3" }, cloud.Records("AddPatient").Keys.OrderBy(k => k));
            Assert.Empty(new LocalDbManager().GetFailedIdsForResync(EDataTypes.Patient, true));
        }

        [Fact]
        public void ClinicWithoutConnectorIdIsRefusedAndNoSyncDateKept()
        {
            Engine.Settings("SyncDataTypes", "1", "ClinicID1", "");
            SyncOnce();
            Assert.Equal(0, cloud.Received("AddPatient"));
            Assert.Null(new LocalDbManager().GetLastSyncDate(EDataTypes.Patient));
        }

        [Fact]
        public void SyncDataTypesLimitsTheTypesAndBatchSizeSplitsUploads()
        {
            Engine.Settings("SyncDataTypes", "1", "BatchSize", "2");
            SyncOnce();
            var all = cloud.ReadAll();
            Assert.Equal(new[] { "AddPatient" }, ((Dictionary<string, object>)((Dictionary<string, object>)all["Records"])[CloudApiStandIn.Connector]).Keys);
            Assert.Equal(2, cloud.Batches("AddPatient"));
            Assert.Equal(3, cloud.Received("AddPatient"));
        }

        [Fact]
        public void AppointmentDeletedFromDentrixReachesTheDeleteEndpoint()
        {
            Engine.Settings("SyncDataTypes", "4");
            DentrixSql.Execute("UPDATE admin.appt SET automodifiedtimestamp = now()");
            SyncOnce();
            Assert.Equal(new[] { "1", "2" }, cloud.Records("AddAppointment").Keys.OrderBy(k => k));

            DentrixSql.Execute("DELETE FROM admin.appt WHERE apptid = 2");
            new LocalDbManager().SetLastSyncDate(EDataTypes.Appointment, DateTime.Now.AddDays(-1));
            SyncOnce();

            Assert.Equal(new object[] { 2 }, cloud.Deleted("AddAppointment"));
            Assert.Equal(new[] { "1" }, cloud.Records("AddAppointment").Keys);
            Assert.Equal(new[] { 1 }, new LocalDbManager().GetSyncedIds(EDataTypes.Appointment));
        }
    }
}
