using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace DallaTor.Common.DTO
{
    public class AppointmentDTO : BaseDTO
    {
        public int? AppointmentId { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public DateTime? AppointmentStart { get; set; }
        public int? AppointmentLength { get; set; }
        public string OperatoryId { get; set; }
        public string ProviderId { get; set; }
        public string StaffId { get; set; }
        public bool AmountOverriden { get; set; }
        public decimal Amount { get; set; }
        public int? PatientId { get; set; }
        public int? StatusId { get; set; }
        public string AppointmentReason { get; set; }
        public NewPatientInfoDTO NewPatientInfo { get; set; }
        public List<string> AdaCodes { get; set; }

        public List<int> TxProcs { get; set; }

        public AppointmentDTO OriginalDetail { get; set; }
        public bool Deleted { get; set; }
        public string AppendNote { get; set; }

        public override int Identifier => this.AppointmentId ?? 0;

        public AppointmentDTO()
        {
            AppointmentId = 0;
            AppointmentDate = DateTime.MinValue;
            AppointmentStart = DateTime.MinValue;
            AppointmentLength = 0;
            OperatoryId = string.Empty;
            ProviderId = string.Empty;
            StaffId = string.Empty;
            AmountOverriden = false;
            Amount = 0;
            PatientId = 0;
            AppointmentReason = string.Empty;
            NewPatientInfo = null;
            AdaCodes = new List<string>();
            TxProcs = new List<int>();
        }
    }
}
