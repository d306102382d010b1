using System;
using System.Web.Script.Serialization;

namespace DallaTor.Common.DTO
{
    public class DeleteBaseDTO : BaseDTO
    {
        private int _id;

        public DeleteBaseDTO()
        {
        }

        [ScriptIgnore]
        public override DateTime? automodifiedtimestamp { get; set; }

        public DeleteBaseDTO(int id)
        {
            this._id = id;
        }

        public override int Identifier => this._id;
    }

    public class DeleteAppointmentDTO : DeleteBaseDTO
    {
        public DeleteAppointmentDTO() : base() { }

        public DeleteAppointmentDTO(int id) : base(id) { }
    }

    public class DeletePatientDTO : DeleteBaseDTO
    {
        public DeletePatientDTO() : base() { }

        public DeletePatientDTO(int id) : base(id) { }
    }

    public class DeleteOperatoryDTO : DeleteBaseDTO
    {
        public DeleteOperatoryDTO() : base() { }

        public DeleteOperatoryDTO(int id) : base(id) { }
    }

    public class DeleteProcedureDTO : DeleteBaseDTO
    {
        public DeleteProcedureDTO() : base() { }

        public DeleteProcedureDTO(int id) : base(id)
        {
            ProcId = id;
        }

        public int ProcId { get; set; }
    }

    public class DeleteProviderDTO : DeleteBaseDTO
    {
        public DeleteProviderDTO() : base() { }

        public DeleteProviderDTO(int id) : base(id) { }
    }

    public class DeleteInsurancePaymentDTO : DeleteBaseDTO
    {
        public DeleteInsurancePaymentDTO() : base() { }

        public DeleteInsurancePaymentDTO(int id) : base(id) { }
    }

    public class DeleteAdjustmentDTO : DeleteBaseDTO
    {
        public DeleteAdjustmentDTO() : base() { }

        public DeleteAdjustmentDTO(int id) : base(id) { }
    }

    public class DeletePaymentDTO : DeleteBaseDTO
    {
        public DeletePaymentDTO() : base() { }

        public DeletePaymentDTO(int id) : base(id) { PaymentId = id; }

        public int PaymentId { get; set; }
    }

    public class DeleteChargeDTO : DeleteBaseDTO
    {
        public DeleteChargeDTO() : base() { }

        public DeleteChargeDTO(int id) : base(id) { ChargeId = id; }

        public int ChargeId { get; set; }
    }

    public class DeleteInsuranceDTO : DeleteBaseDTO
    {
        public DeleteInsuranceDTO() : base() { }

        public DeleteInsuranceDTO(int id) : base(id) { CarrierId = id; }

        public int CarrierId { get; set; }
    }

    public class DeleteInsuredDTO : DeleteBaseDTO
    {
        public DeleteInsuredDTO() : base() { }
        public DeleteInsuredDTO(int id) : base(id) { InsuredId = id; }

        public int InsuredId { get; set; }
    }

    public class DeleteNoteDto : DeleteBaseDTO
    {
        public int NoteId { get; set; }

        public DallaTor.Common.Enums.ENoteType  NoteType { get; set; }

        public DeleteNoteDto(int id, DallaTor.Common.Enums.ENoteType noteType) : base(id)
        {
            this.NoteId = id;
            this.NoteType = noteType;
        }

    }
}
