/*
 * One package: id, descripcion, valor, promocionactiva, cantidadpromo and obsequiospromo, all kept
 * as strings, so callers must parse any number.
 */
namespace QuaneVel.Dto
{
    public class PaqueteDTO
    {
        public string id { get; set; }
        public string descripcion { get; set; }
        public string valor { get; set; }
        public string promocionactiva { get; set; }
        public string cantidadpromo { get; set; }
        public string obsequiospromo { get; set; }
    }
}
