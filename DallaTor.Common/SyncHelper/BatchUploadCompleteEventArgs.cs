/*
 * Carries one batch upload's server response to UploadComplete handlers, along with a callback
 * that lets a handler flag the upload as failed. BatchSync passes its SetErrorsDelegate, which
 * sets its Errors flag.
 */
using System;
using DallaTor.Common.SyncHelper.WebResults;

namespace DallaTor.Common.SyncHelper
{
    public class BatchUploadCompleteEventArgs : EventArgs
    {
        public readonly WebResponseSet WebResponseSet;
        public readonly Action ErrorCallback;

        /// <summary>
        /// This constructor leaves ErrorCallback null, so handlers must check it before invoking.
        /// </summary>
        public BatchUploadCompleteEventArgs()
        {
            WebResponseSet = new WebResponseSet();
        }

        public BatchUploadCompleteEventArgs (WebResponseSet webResponseSet, Action errorCallback)
        {
            WebResponseSet = webResponseSet;
            ErrorCallback = errorCallback;
        }
    }
}
