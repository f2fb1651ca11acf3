/*
 * Category query: terminal, proveedorId, comercio and point of sale ids, all strings.
 */
namespace QuaneVel.Dto
{
    public class GetPackageCategoriesRequestDTO
    {
        public string terminalId { get; set; }
        public string proveedorId { get; set; }
        public string comercioId { get; set; }
        public string puntoDeVentaId { get; set; }
    }
}
