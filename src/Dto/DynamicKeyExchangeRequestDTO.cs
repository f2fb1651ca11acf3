/*
 * Request body holding one string, llaveAES, for the dynamic key exchange.
 */
namespace QuaneVel.Dto
{
    public class DynamicKeyExchangeRequestDTO
    {
        public string llaveAES { get; set; }
    }
}
