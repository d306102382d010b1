/*
 * Describes one operatory with a numeric id that serves as the identifier, a string id and a
 * title, all reset to zero or empty when constructed.
 */
using DallaTor.Common.Enums;
using System;

namespace DallaTor.Common.DTO
{
    public class OperatoryDTO : BaseDTO
    {
        public int IdNumber = 0;
        public string OperatoryId = String.Empty;
        public string Title = string.Empty;
        public override int Identifier => IdNumber;

        public OperatoryDTO()
        {
            this.Title = String.Empty;
            this.OperatoryId = String.Empty;
            this.automodifiedtimestamp = DateTime.MinValue;
            this.IdNumber = 0;
        }



    }
}
