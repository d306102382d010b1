using System;

namespace DallaTor.Common.DTO
{
    public class ChargeDto : BaseDTO
    {
        public override int Identifier => this.chargeId;

        public int chargeId { get; set; }

        public int patid { get; set; }

        public int guarid { get; set; }

        public DateTime procdate { get; set; }

        public DateTime createdate { get; set; }

        public string provid { get; set; }

        public int chargetype { get; set; }

        public string chargetypestring { get; set; }

        public decimal amount { get; set; }

        public bool history { get; set; }
    }
}
