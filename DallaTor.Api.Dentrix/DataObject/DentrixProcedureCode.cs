/*
 * Holds a procedure code id, its ADA code and, for multi-codes, the linked code ids, as an
 * in-memory object that cannot become an upload DTO.
 */
using DallaTor.Common.Data;
using DallaTor.Dentrix.DAO;
using System.Collections.Generic;

namespace DallaTor.Dentrix.DataObject
{
    public class DentrixProcedureCode : DataObjectBase
    {
        public int ProcedureCodeId { get; set; }
        public string AdaCode { get; set; }
        public bool IsMultiCode { get; set; }
        public int MultiCodeLinkCount { get; set; }
        public List<int> MultiCodeIds { get; set; }
        public IDataAccessor dataAccessor { get; internal set; }

        public DentrixProcedureCode()
        {
            AdaCode = string.Empty;
            MultiCodeIds = new List<int>();
        }

        public override T GetDto<T>()
        {
            // Every call throws, whatever T is.
            throw new System.InvalidOperationException("This class should never be serialized as DTO object for upload at this time");
        }
    }
}
