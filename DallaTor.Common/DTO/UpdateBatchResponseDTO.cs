/*
 * Groups per-record update results under the request id and connector id they answer, starting
 * with an empty result list and empty ids.
 */
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class UpdateBatchResponseDTO
    {
        public string RequestID { get; set; }
        public string PMSConnectorId { get; set; }
        public List<UpdateResponseDTO> Result { get; set; }

        public UpdateBatchResponseDTO()
        {
            Result = new List<UpdateResponseDTO>();
            RequestID = string.Empty;
            PMSConnectorId = string.Empty;
        }
    }
}
