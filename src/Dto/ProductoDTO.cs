/*
 * One product: productNumber, productName and valor, all strings.
 */
namespace QuaneVel.Dto
{
    public class ProductoDTO
    {
        public string productNumber { get; set; }
        public string productName { get; set; }
        public string valor { get; set; }
    }
}
