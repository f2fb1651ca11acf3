/*
 * Packages answer, holding the PaqueteDTO list under paquetes.
 */
using System.Collections.Generic;

namespace QuaneVel.Dto
{
    public class GetPackageResponseDTO
    {
        public List<PaqueteDTO> paquetes { get; set; }
    }
}
