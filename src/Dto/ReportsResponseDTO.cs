/*
 * Reports answer, holding the ReporteDTO list under reportes.
 */
using System.Collections.Generic;

namespace QuaneVel.Dto
{
    public class ReportsResponseDTO
    {
        public List<ReporteDTO> reportes { get; set; }
    }
}
