using DallaTor.Common.Enums;
using System;
using System.Web.Script.Serialization;

namespace DallaTor.Common.DTO
{
    public abstract class BaseDTO
    {
        public abstract int Identifier { get;}

        

        public virtual DateTime? automodifiedtimestamp { get; set; }

        public virtual int DentrixId => this.Identifier;

        private EDataSource DataSource { get; set; }

        protected bool ShouldNotSerializeEmptyText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            return true;
        }

        public int PracticeID { get; set; }

        public string ConnectorID { get; set; }

        public string dentrixConnectorID => this.ConnectorID;

    }
}
