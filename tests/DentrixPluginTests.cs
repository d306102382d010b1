using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DallaTor.Tests
{
    /// <summary>
    /// The plug-in's calls through the Dentrix class, on the Dentrix database stand-in
    /// </summary>
    public class DentrixPluginTests : IClassFixture<DentrixDatabase>
    {
        private readonly DallaTor.Dentrix.Dentrix dentrix = new DallaTor.Dentrix.Dentrix();

        private static ApiResponse Ok(string json)
        {
            var response = json.FromJson<ApiResponse>();
            Assert.True(response.WasSuccessful, response.Error);
            return response;
        }

        private static ApiResponse Failed(string json)
        {
            var response = json.FromJson<ApiResponse>();
            Assert.False(response.WasSuccessful);
            return response;
        }

        [Fact]
        public void GetPracticeReadsThePractice()
        {
            var practices = Ok(dentrix.GetPractice()).Results.FromJson<List<Dictionary<string, object>>>();
            Assert.Equal("Maple Street Dental", Assert.Single(practices)["Name"]);
        }

        [Fact]
        public void GetDataRangeAnswersTheIdRangeOfAKnownRangeName()
        {
            Assert.StartsWith("1;", Ok(dentrix.GetDataRange("patients")).Results);
            Assert.Equal("1;7", Ok(dentrix.GetDataRange("PROCLOGS")).Results);
            Assert.Null(dentrix.GetDataRange("PATIENT").FromJson<ApiResponse>().Error);
        }

        [Fact]
        public void EveryReadAnswersByIdRangeAndByDate()
        {
            var reads = new Dictionary<string, Func<string, string>>
            {
                { "Patient", dentrix.GetPatients }, { "Provider", dentrix.GetProviders }, { "Staff", dentrix.GetStaff },
                { "Room", dentrix.GetRooms }, { "Appointment", dentrix.GetAppointments }, { "Transaction", dentrix.GetTransactions },
                { "PatientPayment", dentrix.GetPatientPayments }, { "Charge", dentrix.GetPatientCharges }, { "AccountAging", dentrix.GetAccountAging },
                { "InsurancePayment", dentrix.GetInsurancePayments }, { "InsuranceCarrier", dentrix.GetInsurance }, { "InsuranceLink", dentrix.GetInsured },
                { "Adjustment", dentrix.GetPatientAdjustments }, { "Note", dentrix.GetClinicalNotes }
            };
            foreach (var read in reads)
            {
                Assert.True(Ok(read.Value("1;1000")).Count > 0, read.Key + " by range");
                Assert.True(Ok(read.Value("2026-01-01T00:00:00")).Count > 0, read.Key + " by date");
            }
            Assert.Equal(0, Ok(dentrix.GetPatients("2030-01-01T00:00:00")).Count);
            Assert.Equal(new[] { 2 }, Ok(dentrix.GetPatients("2;2")).Results.FromJson<List<Patient>>().Select(p => p.PatientID));

            var patient = Ok(dentrix.GetPatients("1;1")).Results.FromJson<List<Patient>>().Single();
            Assert.Equal(new DateTime(2019, 4, 12), patient.FirstVisitDate);
            Assert.Equal(new DateTime(2026, 1, 20), patient.LastVisitDate);
            Assert.Equal(4, Ok(dentrix.GetServices(null)).Count);

            var link = Ok(dentrix.GetInsured("1;1")).Results.FromJson<List<InsuranceLink>>().Single();
            Assert.Equal(120, link.BenefitsUsed);
            Assert.Equal(120, link.InsuredMembers.First(m => m.PatientId == 1).BenefitsUsed);
            Assert.Equal(new[] { 0, 1 }, link.InsuredMembers.Where(m => m.PatientId == 2).Select(m => m.InsuranceType).OrderBy(t => t));
        }

        [Fact]
        public void ValidateRecordsNamesTheIdsGoneFromDentrix()
        {
            Assert.Equal("77,78", Ok(dentrix.ValidateRecords("APPOINTMENTS:1,77,2,78")).Results);
            Assert.Null(Ok(dentrix.ValidateRecords("PATIENTS:1,2")).Results);
            Assert.Null(Ok(dentrix.ValidateRecords("ACCOUNT_AGING:1,77")).Results);
            Failed(dentrix.ValidateRecords("NOSUCHRANGE:1"));
        }

        [Fact]
        public void SavePatientsCreatesThenEditsAPatient()
        {
            var created = Ok(dentrix.SavePatients(new PatientDTO
            {
                firstname = "Ada", lastname = "Quinn", guarid = 0, primprovid = "DDS1", birthdate = new DateTime(1985, 5, 4), gender = 2, status = 1,
                addresses = { new Address { Street1 = "3 Elm Court", City = "Springfield", State = "IL", ZipCode = "62704" } },
                phonenumbers = { new Phone { PhoneType = Phone.EPhoneType.Home, PhoneNumber = "217-555-0144" } },
                emails = { "ada.quinn@mail.example" }
            }.ToJson())).Results.FromJson<PatientDTO>();
            Assert.True(created.patid > 3);

            var saved = Ok(dentrix.GetPatients($"{created.patid};{created.patid}")).Results.FromJson<List<Patient>>().Single();
            Assert.Equal("Quinn", saved.LastName);
            Assert.Equal("DDS1", saved.DentistPreferred);
            Assert.Equal(saved.PatientID, saved.ResponsiblePartyID);
            Assert.Equal("2175550144", saved.HomePhone);
            Assert.Equal("3 Elm Court", saved.Address1);
            Assert.Equal("ada.quinn@mail.example", saved.Email);

            Ok(dentrix.SavePatients(new PatientDTO { patid = saved.PatientID, patguid = saved.PatientGUID, firstname = "Adeline", lastname = "Quinn" }.ToJson()));
            Assert.Equal("Adeline", Ok(dentrix.GetPatients($"{created.patid};{created.patid}")).Results.FromJson<List<Patient>>().Single().FirstName);
        }

        [Fact]
        public void PatientEditWithoutGuidIsRefused()
        {
            var response = Failed(dentrix.SavePatients(new PatientDTO { patid = 1, patguid = "", firstname = "Dan", lastname = "Hartley" }.ToJson()));
            Assert.Contains("GUID missing", response.Error);
        }

        private static AppointmentDTO NewAppointment()
        {
            return new AppointmentDTO
            {
                PatientId = 3, AppointmentDate = new DateTime(2026, 3, 9, 0, 0, 0, DateTimeKind.Utc),
                AppointmentStart = new DateTime(2026, 3, 9, 14, 15, 0, DateTimeKind.Utc), AppointmentLength = 45,
                OperatoryId = "OP01", ProviderId = "DDS1", AdaCodes = { "D1110" }
            };
        }

        private Appointment ReadAppointment(int id)
        {
            return Ok(dentrix.GetAppointments($"{id};{id}")).Results.FromJson<List<Appointment>>().SingleOrDefault();
        }

        [Fact]
        public void SaveAppointmentsCreatesEditsAndDeletesAnAppointment()
        {
            var created = Ok(dentrix.SaveAppointments(NewAppointment().ToJson())).Results.FromJson<AppointmentDTO>();
            var saved = ReadAppointment(created.AppointmentId.Value);
            Assert.Equal("14:15", saved.ApptStart);
            Assert.Equal(45, saved.ApptLength);
            Assert.Equal(3, saved.PatientID);

            var original = saved.GetDto<AppointmentDTO>();
            var edit = new AppointmentDTO { AppointmentId = saved.ApptID, PatientId = 3, AppointmentLength = 60, OriginalDetail = original, AppendNote = "Bring x-rays" };
            Ok(dentrix.SaveAppointments(edit.ToJson()));
            Assert.Equal(60, ReadAppointment(saved.ApptID).ApptLength);

            var delete = new AppointmentDTO { AppointmentId = saved.ApptID, PatientId = 3, OriginalDetail = ReadAppointment(saved.ApptID).GetDto<AppointmentDTO>(), Deleted = true };
            Ok(dentrix.SaveAppointments(delete.ToJson()));
            Assert.Null(ReadAppointment(saved.ApptID));
        }

        [Fact]
        public void SaveAppointmentsBooksANewPatient()
        {
            var appointment = NewAppointment();
            appointment.PatientId = 0;
            appointment.NewPatientInfo = new NewPatientInfoDTO { PatientName = "Vega,Lucia", PhoneNumbers = { new Phone { PhoneType = Phone.EPhoneType.Home, PhoneNumber = "2175550177" } } };
            var created = Ok(dentrix.SaveAppointments(appointment.ToJson())).Results.FromJson<AppointmentDTO>();

            var saved = ReadAppointment(created.AppointmentId.Value);
            Assert.Equal("Vega, Lucia", saved.NewPatientInfo.PatientName);
            Assert.Equal("2175550177", saved.NewPatientInfo.PhoneNumbers.First().PhoneNumber);

            appointment.NewPatientInfo.PatientName = "Ruiz, Ana";
            created = Ok(dentrix.SaveAppointments(appointment.ToJson())).Results.FromJson<AppointmentDTO>();
            Assert.Equal("Ruiz, Ana", ReadAppointment(created.AppointmentId.Value).NewPatientInfo.PatientName);
        }

        [Fact]
        public void InvalidAppointmentsAreRefused()
        {
            var badLength = NewAppointment();
            badLength.AppointmentLength = 42;
            Assert.Contains("Invalid Length", Failed(dentrix.SaveAppointments(badLength.ToJson())).Error);

            var noPatient = NewAppointment();
            noPatient.PatientId = 0;
            Assert.Contains("Patient is required", Failed(dentrix.SaveAppointments(noPatient.ToJson())).Error);

            var changed = new AppointmentDTO { AppointmentId = 1, PatientId = 2, AppointmentLength = 30, OriginalDetail = new AppointmentDTO { AppointmentDate = new DateTime(2026, 3, 3), AppointmentLength = 60 } };
            Assert.Contains("modified since requested", Failed(dentrix.SaveAppointments(changed.ToJson())).Error);

            var unknownRoom = NewAppointment();
            unknownRoom.OperatoryId = "OP99";
            Failed(dentrix.SaveAppointments(unknownRoom.ToJson()));
        }

        [Fact]
        public void SchedulesListWeeklyDefaultsAndExceptions()
        {
            var practice = Ok(dentrix.GetPracticeSchedule("1;1001")).Results.FromJson<List<ScheduleData>>();
            Assert.Equal(7, practice.Count);
            Assert.Equal(new[] { "08:00", "12:00", "13:00", "17:00", null, null }, practice.Single(s => s.DayOfWeek == DayOfWeek.Monday).Times);

            var provider = Ok(dentrix.GetProviderSchedule("1;1001")).Results.FromJson<List<ScheduleData>>();
            var vacation = provider.Single(s => !s.IsDefault);
            Assert.Equal(new DateTime(2026, 3, 4), vacation.Date);
            Assert.False(vacation.Available);
            Assert.Equal(7, provider.Count(s => s.IsDefault && s.ResourceId == "DDS1"));

            var room = Ok(dentrix.GetRoomSchedule("1;1001")).Results.FromJson<List<ScheduleData>>();
            Assert.Equal(2005, room.Single(s => s.DayOfWeek == DayOfWeek.Monday).Id);
        }
    }
}
