using DallaTor.Common.Data;
using System;

namespace DallaTor.Data.Objects
{
    public class PracticeRecord : DataObjectBase
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public int Status { get; set; }

        public override T GetDto<T>()
        {
            throw new NotSupportedException();
        }
    }
}
