/*
 * Package query: terminal, tipoProducto, categoriaId, and the comercio and point of sale ids.
 */
namespace QuaneVel.Dto
{
    public class GetPackageRequestDTO
    {
        public string terminalId { get; set; }
        public string tipoProducto { get; set; }
        public string categoriaId { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
