/*
 * Result of an assistance sale: success flag, transaction id and message.
 */
namespace QuaneVel.Dto
{
    public class AssistanceResponseDTO
    {
        public bool state { get; set; }
        public string transactionID { get; set; }
        public string message { get; set; }
    }
}
