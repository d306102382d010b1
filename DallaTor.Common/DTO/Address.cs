namespace DallaTor.Common.DTO
{
    public class Address
    {
        public long DentrixId;
        public string Street1;
        public string Street2;
        public string City;
        public string State;
        public string ZipCode;
    }
}
