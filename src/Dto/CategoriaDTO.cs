/*
 * One package category: an id and a descripcion, both strings.
 */
namespace QuaneVel.Dto
{
    public class CategoriaDTO
    {
        public string id { get; set; }
        public string descripcion { get; set; }
    }
}
