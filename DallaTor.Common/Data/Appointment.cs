/*
 * Holds one scheduled appointment and turns it into an AppointmentDTO. GetDto copies the ids,
 * date, operatory, provider, staff and amount fields. It parses the start time from an
 * hours:minutes string and attaches new-patient details only when PatientID is 0. When CDTCode
 * holds a JSON array, it reads that array as a list of integers into TxProcs. Any exception during
 * the build is logged and rethrown.
 */
using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using DallaTor.Logging;
using System;
using System.Collections.Generic;

namespace DallaTor.Common.Data
{
    public class Appointment : DataObjectBase
    {
        /// <summary>
        /// Shared by all instances; GetDto uses it to log a failed conversion before rethrowing.
        /// </summary>
        static object logger = Logger.GetLogger(typeof(Common.Data.Appointment));

        public int ApptID { get; set; }
        public int PatientID { get; set; }
        public string ProviderID { get; set; }
        public string StaffID { get; set; }
        public string ChairNumber { get; set; }
        public string ApptStart { get; set; }
        public int ApptEnd { get; set; }
        public Int32 ApptLength { get; set; }
        public DateTime ScheduledDate { get; set; }
        public decimal Amount { get; set; }
        public int ApptTypeID { get; set; }
        public string ApptTypeDescr { get; set; }
        public string ApptNotes { get; set; }
        public string ConfirmStatus { get; set; }
        public string ApptStatusNotes { get; set; }
        public DateTime ApptDateConfirmed { get; set; }
        public Int32 ApptClass { get; set; }
        public Int32 ApptStatus { get; set; }
        public string ApptDeleteNote { get; set; }
        public string ApptWalkoutTime { get; set; }
        public string CDTCode { get; set; }
        public string CDTCodeDescr { get; set; }
        public string CDTFee { get; set; }
        public string LineNumber { get; set; }
        public bool AmountOverriden { get; set; }
        public string AppointmentReason { get; set; }
        public NewPatientInfoDTO NewPatientInfo { get; set; }

        public Appointment()
        {
            ApptID = 0;
            PatientID = 0;
            ProviderID = string.Empty;
            StaffID = string.Empty;
            ChairNumber = string.Empty;
            ApptStart = string.Empty;
            ApptLength = 0;
            ScheduledDate = DateTime.MinValue;
            Amount = decimal.Zero;
            ApptTypeID = 0;
            ApptTypeDescr = string.Empty;
            ApptNotes = string.Empty;
            ConfirmStatus = string.Empty;
            ApptStatusNotes = string.Empty;
            ApptDateConfirmed = DateTime.MinValue;
            ApptClass = 0;
            ApptStatus = 0;
            ApptDeleteNote = string.Empty;
            ApptWalkoutTime = string.Empty;
            CDTCode = string.Empty;
            CDTCodeDescr = string.Empty;
            CDTFee = string.Empty;
            LineNumber = string.Empty;
            AmountOverriden = false;
            AppointmentReason = string.Empty;
            // Stays null unless set; GetDto passes it on only for appointments whose PatientID is
            // 0.
            NewPatientInfo = null;
        }

        public override T GetDto<T>()
        {
            try
            {
                var returnVal = new AppointmentDTO
                {
                    automodifiedtimestamp = automodifiedtimestamp,
                    AppointmentId = this.ApptID,
                    AppointmentDate = this.ScheduledDate
                };

                // ApptStart must not be null, because Split is called on it directly. The empty
                // default splits into a single empty part.
                var timeList = ApptStart.Split(':');

                var hour = 0;
                var minutes = 0;

                // Only a two-part value is parsed: "14:30" gives hour 14 and minutes 30, while ""
                // or "1430" leave both at 0. A part that is not a number makes Convert.ToInt32
                // throw, and the catch below logs and rethrows that.
                if (!string.IsNullOrWhiteSpace(timeList[0]) && timeList.Length == 2)
                {
                    hour = Convert.ToInt32(timeList[0]);
                    minutes = Convert.ToInt32(timeList[1]);
                }

                // The start is a time of day added to DateTime.MinValue and is not combined with
                // ScheduledDate. For example, "14:30" becomes 14:30 on the first day of
                // DateTime.MinValue.
                returnVal.AppointmentStart = DateTime.MinValue.AddHours(hour).AddMinutes(minutes);
                returnVal.AppointmentLength = this.ApptLength;
                returnVal.OperatoryId = this.ChairNumber;
                returnVal.ProviderId = this.ProviderID;
                returnVal.StaffId = this.StaffID;
                returnVal.AmountOverriden = this.AmountOverriden;
                returnVal.Amount = this.Amount;
                returnVal.PatientId = this.PatientID;
                returnVal.AppointmentReason = this.AppointmentReason;
                returnVal.PracticeID = PracticeID;

                // With no patient id, the contact details collected for a new patient travel with
                // the appointment instead.
                if (returnVal.PatientId == 0)
                {
                    returnVal.NewPatientInfo = this.NewPatientInfo;
                }

                // A CDTCode such as "[12,15]" becomes TxProcs holding 12 and 15. Any other code
                // leaves TxProcs as the DTO set it. CDTCode must not be null, because StartsWith
                // is called on it directly.
                if (CDTCode.StartsWith("["))
                {
                    returnVal.TxProcs = JsonHelper.FromJson<List<int>>(this.CDTCode);
                }

                return returnVal as T;
            }
            catch (Exception ex)
            {
                Logger.Log(logger, $"Failed to populate DTO for Appointment: {ex.Message}", Logger.ELogLevel.Error);
                // A bare throw keeps the original stack trace, so the caller still sees the real
                // failure after it is logged.
                throw;
            }
        }
    }
}
