/*
 * Reports the end of a BatchSync run: the sync start time, the data type uploaded, and whether any
 * batch failed. BatchSync.ExecuteDone fills all three from its own state.
 */
using DallaTor.Common.Enums;
using System;

namespace DallaTor.Common.SyncHelper
{
    public class BatchUploadsDoneEventArgs : EventArgs
    {
        public DateTime? StartTime { get; set; }
        public EDataTypes UploadType { get; set; }

        public bool Errors { get; set; }

        /// <summary>
        /// Defaults to no start time and the Invalid type, and leaves Errors false.
        /// </summary>
        public BatchUploadsDoneEventArgs()
        {
            StartTime = null;
            UploadType = EDataTypes.Invalid;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="startTime">the sync start time to record</param>
        public BatchUploadsDoneEventArgs(DateTime? startTime, EDataTypes uploadType, bool errors)
        {
            StartTime = startTime;
            UploadType = uploadType;
            Errors = errors;
        }
    }
}
