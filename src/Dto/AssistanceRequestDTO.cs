/*
 * Assistance sale request: every RechargeRequestDTO field plus cedula, all strings.
 */
namespace QuaneVel.Dto
{
    public class AssistanceRequestDTO : RechargeRequestDTO
    {
        public string cedula { get; set; }
    }
}
