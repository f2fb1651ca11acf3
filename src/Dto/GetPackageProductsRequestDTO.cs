/*
 * Package provider query: terminal, tipoProducto, comercio and point of sale ids.
 */
namespace QuaneVel.Dto
{
    public class GetPackageProductsRequestDTO
    {
        public string terminalId { get; set; }
        public string tipoProducto { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
