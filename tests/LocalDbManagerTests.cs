using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DallaTor.Tests
{
    public class LocalDbManagerTests
    {
        private readonly LocalDbManager db;

        public LocalDbManagerTests()
        {
            TestHost.ResetSyncFile();
            db = new LocalDbManager();
        }

        private static WebResponseSet Uploaded(int statusCode, WebResultDetails result, params int[] ids)
        {
            return new WebResponseSet
            {
                StatusCode = statusCode,
                DataType = EDataTypes.Patient,
                Result = result,
                UploadObjects = ids.Select(i => (BaseDTO)new PatientDTO { patid = i, lastname = "Name" + i }).ToList()
            };
        }

        private static List<IndividualResultRecord> Records(params int[] ids)
        {
            return ids.Select(i => new IndividualResultRecord { DentrixId = i }).ToList();
        }

        [Fact]
        public void SuccessfulUploadIsRecordedWithItsHash()
        {
            Assert.True(db.AddSyncResults(Uploaded(200, null, 1, 2)));

            Assert.Equal(new[] { 1, 2 }, db.GetSyncedIds(EDataTypes.Patient).OrderBy(i => i));
            Assert.Empty(db.GetFailedIdsForResync(EDataTypes.Patient, false));
            Assert.Equal(64, db.GetHashForSavedObject(EDataTypes.Patient, new PatientDTO { patid = 1 }).Length);
            Assert.Null(db.GetHashForSavedObject(EDataTypes.Patient, new PatientDTO { patid = 3 }));
        }

        [Fact]
        public void PartialFailureMarksOnlyTheNotInsertedRecordsFailed()
        {
            var result = new WebResultDetails { InsertedList = Records(1), NotInsertedList = Records(2) };
            db.AddSyncResults(Uploaded(200, result, 1, 2));

            Assert.Equal(new[] { 1 }, db.GetSyncedIds(EDataTypes.Patient));
            Assert.Equal(new[] { 2 }, db.GetFailedIdsForResync(EDataTypes.Patient, false));
            Assert.Null(db.GetHashForSavedObject(EDataTypes.Patient, new PatientDTO { patid = 2 }));
        }

        [Fact]
        public void WholeFailureMarksEveryRecordFailedUntilItFailsTenTimes()
        {
            db.AddSyncResults(Uploaded(500, null, 1, 2));
            Assert.Empty(db.GetSyncedIds(EDataTypes.Patient));
            Assert.Equal(new[] { 1, 2 }, db.GetFailedIdsForResync(EDataTypes.Patient, false).OrderBy(i => i));

            for (int i = 0; i < 9; i++)
                db.AddSyncResults(Uploaded(500, null, 1));
            Assert.Equal(new[] { 2 }, db.GetFailedIdsForResync(EDataTypes.Patient, false));
            Assert.Equal(new[] { 1, 2 }, db.GetFailedIdsForResync(EDataTypes.Patient, true).OrderBy(i => i));
        }

        [Fact]
        public void SyncedIdsAreLimitedToThoseModifiedSinceTheDate()
        {
            var response = Uploaded(200, null, 1, 2);
            response.UploadObjects[0].automodifiedtimestamp = DateTime.Today.AddDays(-40);
            response.UploadObjects[1].automodifiedtimestamp = DateTime.Today.AddDays(-1);
            db.AddSyncResults(response);

            Assert.Equal(new[] { 2 }, db.GetSyncedIds(EDataTypes.Patient, DateTime.Today.AddDays(-30)));
        }

        [Fact]
        public void LastSyncDateIsKeptPerTypeAndCanBeCleared()
        {
            var when = new DateTime(2026, 11, 3, 14, 5, 0);
            db.SetLastSyncDate(EDataTypes.Appointment, when);

            Assert.Equal(when, db.GetLastSyncDate(EDataTypes.Appointment));
            Assert.Null(db.GetLastSyncDate(EDataTypes.Patient));

            db.SetLastSyncDate(EDataTypes.Appointment, null);
            Assert.Null(db.GetLastSyncDate(EDataTypes.Appointment));
        }
    }
}
