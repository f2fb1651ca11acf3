/*
 * Recharge sale result: success flag, transaction id and message.
 */
namespace QuaneVel.Dto
{
    public class RechargeResponseDTO
    {
        public bool state { get; set; }
        public string transactionID { get; set; }
        public string message { get; set; }
    }
}
