/*
 * Sends an assistance sale through CommonsClient.executeProcess with process id 202003 and reads
 * the answer as AssistanceResponseDTO.
 */
using QuaneVel.Dto;

namespace QuaneVel.Http
{
    class AssistanceClient
    {
        CommonsClient commonsClient = new CommonsClient();

        public ResponseDTO makeAssistance(AssistanceRequestDTO dto)
        {
            return commonsClient.executeProcess<AssistanceResponseDTO>("202003", dto);
        }
    }
}
