/*
 * Reports the outcome of updating one record: both of its ids, a message and a success flag.
 */
namespace DallaTor.Common.DTO
{
    public class UpdateResponseDTO
    {
        public int PMSId { get; set; }
        public int RL_ID { get; set; }
        public string Message { get; set; }
        public bool IsSuccess { get; set; }
    }
}
