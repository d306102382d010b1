/*
 * Contract for a result object that fills itself by parsing a raw response string and records its
 * endpoint key and data type.
 */
using DallaTor.Common.Enums;

namespace DallaTor.Common.Interfaces
{
    public interface IWebResultParsable
    {
        void Parse(string inputResult);
        string EndPointKey { get; set; }
        EDataTypes DataType { get; set; }
    }
}
