/*
 * Holds one patient note with its type, provider, dates and text, and maps it to NoteDto. Unlike
 * the Appointment conversion, GetDto turns any exception into a logged error and returns null.
 */
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Logging;
using System;

namespace DallaTor.Common.Data
{
    public class Note : DataObjectBase
    {
        static object logger = Logger.GetLogger(typeof(Note));
        public int NoteId { get; set; }
        public ENoteType NoteType { get; set; }
        public string ProviderId { get; set; }
        public int PatientId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime NoteDate { get; set; }
        public DateTime LockedDate { get; set; }
        public string Text { get; set; }       

        /// <summary>
        /// NoteType is stored in the DTO as its int value. Callers must handle a null result in two
        /// cases: a failed build, or a T that NoteDto cannot be cast to.
        /// </summary>
        public override T GetDto<T>()
        {
            try
            {
                return new NoteDto
                {
                    automodifiedtimestamp = automodifiedtimestamp,
                    NoteId = NoteId,
                    NoteType = (int)NoteType,
                    ProviderId = ProviderId,
                    PatientId = PatientId,
                    CreatedDate = CreatedDate,
                    NoteDate = NoteDate,
                    LockedDate = LockedDate,
                    Text = Text,
                    PracticeID = PracticeID
                } as T;
            } catch(Exception e)
            {
                // Nothing is rethrown; the error message is the only trace left of the failure.
                Logger.Log(logger, $"Failed to generate ClinicalNoteDto: {e.Message}", Logger.ELogLevel.Error);
                return null;
            }
           
        }
    }
}
