/*
 * Maps an appointment to and from an Appt_Rec XML record with an empty namespace, giving
 * properties short element names such as ApptId, OpId and ProcCodeList, whose ProcCode items are
 * AppointmentProcedureAttachmentXml entries. AppointmentDate is excluded from the XML and is
 * written and read only through the ApptDate string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace DallaTor.Dentrix.DataObject
{
	[XmlRoot("Appt_Rec", Namespace="", IsNullable=false)]
    public class DentrixAppointmentXml
    {
		[XmlElement("PatientId")]
		public int PatientId { get; set; }

		[XmlElement("ApptId")]
		public int AppointmentId { get; set; }

		[XmlIgnore]
		public DateTime? AppointmentDate { get; set; }

		[XmlElement("ApptDate")]
		public string AppointmentDateString { 
			// Dates are written as yyyy-MM-dd with no time part, so 14:30 on any day is written as
			// the bare date; an unset date gives an empty string here.
			get { return AppointmentDate.HasValue ? AppointmentDate.Value.ToString("yyyy-MM-dd") : string.Empty; }
			// DateTime.Parse uses the current culture, and an empty or malformed ApptDate throws
			// instead of leaving the date null.
			set { AppointmentDate = DateTime.Parse(value); }
		}

		public int? TimeHr { get; set; }

		public int? TimeMin { get; set; }

		[XmlElement("ApptLength")]
        public int? AppointmentLength { get; set; }

        [XmlElement("OpId")]
        public string OperatoryId { get; set; }

        [XmlElement("ProviderId")]
        public string ProviderId { get; set; }

        [XmlElement("StaffId")]
        public string StaffId { get; set; }

        [XmlElement("Amount")]
        public decimal? Amount { get; set; }

        [XmlElement("ApptReason")]
        public string AppointmentReason { get; set; }

		[XmlElement("Status")]
		public int? Status { get; set; }

		[XmlElement("RefId")]
		public int? ReferralId { get; set; }

		[XmlArray("ProcCodeList")]
		[XmlArrayItem("ProcCode")]
        public List<AppointmentProcedureAttachmentXml> ProcCodeList { get; set; }

		/// <summary>
		/// XmlSerializer calls a ShouldSerializeX method to decide whether to write property X;
		/// here an AppointmentId of 0 leaves ApptId out of the output.
		/// </summary>
		public bool ShouldSerializeAppointmentId()
		{
			return AppointmentId != 0;
		}

		public bool ShouldSerializeAppointmentDate()
		{
			return AppointmentDate.HasValue;
		}

		public bool ShouldSerializeAppointmentDateString()
		{
			return AppointmentDate.HasValue;
		}

		public bool ShouldSerializeTimeHr()
		{
			return TimeHr.HasValue;
		}

		public bool ShouldSerializeTimeMin()
		{
			return TimeMin.HasValue;
		}

		public bool ShouldSerializeAppointmentLength()
		{
			return AppointmentLength.HasValue;
		}

		public bool ShouldSerializeOpId()
		{
			return OperatoryId != null;
		}

		public bool ShouldSerializeProvId()
		{
			return ProviderId != null;
		}

		public bool ShouldSerializeStaffId()
		{
			return StaffId != null;
		}

		public bool ShouldSerializeAmount()
		{
			return Amount.HasValue;
		}

		public bool ShouldSerializeAppointmentReason()
		{
			return AppointmentReason != null;
		}

		public bool ShouldSerializeProcCodeList()
		{
			return ProcCodeList != null;
		}

		public bool ShouldSerializeStatus()
		{
			return Status.HasValue;
		}

		public bool ShouldSerializeReferralId()
		{
			return ReferralId.HasValue;
		}
	}
}
