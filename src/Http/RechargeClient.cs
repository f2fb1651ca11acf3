/*
 * Sends a recharge sale through CommonsClient.executeProcess with process id 202002, typing the
 * answer as RechargeResponseDTO.
 */
using QuaneVel.Dto;

namespace QuaneVel.Http
{
    class RechargeClient
    {
        CommonsClient commonsClient = new CommonsClient();

        public ResponseDTO makeRecharge(RechargeRequestDTO dto)
        {
            return commonsClient.executeProcess<RechargeResponseDTO>("202002", dto);
        }
    }
}
