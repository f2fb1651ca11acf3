/*
 * Package providers answer: a state flag and a PackageProductDTO list.
 */
using System.Collections.Generic;

namespace QuaneVel.Dto
{
    public class GetPackageProductsResponseDTO
    {
        public bool state { get; set; }
        public List<PackageProductDTO> products { get; set; }
    }
}
