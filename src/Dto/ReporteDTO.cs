/*
 * One report row: fecha, msisdn, valor, producto, transactionID and estado, each a string.
 */
namespace QuaneVel.Dto
{
    public class ReporteDTO
    {
        public string fecha { get; set; }
        public string msisdn { get; set; }
        public string valor { get; set; }
        public string producto { get; set; }
        public string transactionID { get; set; }
        public string estado { get; set; }
    }
}
