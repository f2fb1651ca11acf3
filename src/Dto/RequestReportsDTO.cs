/*
 * Reports request: terminalId and productNumber. The tests put a product tipo in productNumber.
 */
namespace QuaneVel.Dto
{
    public class RequestReportsDTO
    {
        public string terminalId { get; set; }
        public string productNumber { get; set; }
    }
}
