/*
 * Categories answer, holding the CategoriaDTO list under categorias.
 */
using System.Collections.Generic;

namespace QuaneVel.Dto
{
    public class GetPackageCategoriesResponseDTO
    {
        public List<CategoriaDTO> categorias { get; set; }
    }
}
