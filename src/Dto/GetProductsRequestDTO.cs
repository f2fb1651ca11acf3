/*
 * Product query for one tipo, with terminal, comercio and point of sale ids.
 */
namespace QuaneVel.Dto
{
    public class GetProductsRequestDTO
    {
        public string terminalId { get; set; }
        public string tipo { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
