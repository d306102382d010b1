/*
 * Holds a server's reply to a posted batch. BatchSync gets it from WebAssistant.SubmitPost, then
 * sets UploadObjects and DataType itself before raising UploadComplete. Parse fills an existing
 * instance from JSON text.
 */
using System;
using System.Collections.Generic;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Logging;

namespace DallaTor.Common.SyncHelper
{
    public class WebResponseSet : WebResponseBase, IWebResultParsable
    {
        public WebResultDetails Result { get; set; }
        public List<BaseDTO> UploadObjects { get; set; }

        /// <summary>
        /// The defaults describe a failed call, so an instance never filled by Parse reads as
        /// unsuccessful, with status 400.
        /// </summary>
        public WebResponseSet()
        {
            StatusCode = 400;
            IsSuccess = false;
            Message = @"No response received";
            Result = null;
        }

        public override void Parse(string inputResult)
        {
            try
            {
                // Reads into a separate object and then copies five fields. Anything not copied
                // here, such as DataType, keeps its current value.
                WebResponseSet wrs = JsonHelper.FromJson<WebResponseSet>(inputResult);
                this.StatusCode = wrs.StatusCode;
                this.IsSuccess = wrs.IsSuccess;
                this.Message = wrs.Message;
                this.Result = wrs.Result;
                this.UploadObjects = wrs.UploadObjects;
            }
            catch (Exception ex)
            {
                // If deserialization fails, no field has been copied yet, so this object is
                // unchanged. The full detail goes to Debug, a short message goes to Error, and
                // throw rethrows with the original stack.
                Logger.Log($"WebResponseSet Parse Exception occurred: {ex.Message}{Environment.NewLine}{ex.StackTrace}" +
                       $"{(ex.InnerException == null ? string.Empty : $"{Environment.NewLine}{ex.InnerException.Message}{Environment.NewLine}{ex.InnerException.StackTrace}")}", Logger.ELogLevel.Debug);
                Logger.Log($"WebResponseSet Parse Exception occurred: {ex.Message}" +
                       $"{(ex.InnerException == null ? string.Empty : $"{Environment.NewLine}{ex.InnerException.Message}")}", Logger.ELogLevel.Error);
                throw;
            }
        }
    }
}
