using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class DeletedIdsDTO
    {
        public DeletedIdsDTO()
        {
            Items = new List<DeleteBaseDTO>();
        }

        public List<DeleteBaseDTO> Items { get; set; }
    }
}
