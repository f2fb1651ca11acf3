/*
 * Balance answer: a state flag and the cash-in and cash-out cupo figures, as strings.
 */
namespace QuaneVel.Dto
{
    public class ResponseGetBalanceDTO
    {
        public bool state { get; set; }
        public string cupoDisponibleCashIn { get; set; }
        public string cupoDisponibleCashOut { get; set; }
    }
}
