using System;

namespace DallaTor.Common.DTO
{
    public class NoteDto : BaseDTO
    {
        public override int Identifier => NoteId;
        public int NoteId { get; set; }

        public int NoteType { get; set; }

        public string ProviderId { get; set; }

        public int PatientId { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime NoteDate { get; set; }

        public DateTime LockedDate { get; set; }

        public string Text { get; set; }
    }
}
