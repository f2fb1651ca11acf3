/*
 * Package sale request. Every field, amount included, travels as a string, so the caller must
 * format the amount.
 */
namespace QuaneVel.Dto
{
    public class PackageRequestDTO
    {
        public string terminalId { get; set; }
        public string amount { get; set; }
        public string msisdn { get; set; }
        public string password { get; set; }
        public string productNumber { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
