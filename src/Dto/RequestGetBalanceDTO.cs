/*
 * Balance request naming the terminal, comercio and point of sale.
 */
namespace QuaneVel.Dto
{
    public class RequestGetBalanceDTO
    {
        public string terminalId { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
