/*
 * Products answer: a state flag and a ProductoDTO list.
 */
using System.Collections.Generic;

namespace QuaneVel.Dto
{
    public class GetProductsResponseDTO
    {
        public bool state { get; set; }
        public List<ProductoDTO> products { get; set; }
    }
}
