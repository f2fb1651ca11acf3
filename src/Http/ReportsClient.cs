/*
 * Asks for recent transactions through CommonsClient.executeProcess with process id 202005. The
 * tests read responseData as ReportsResponseDTO.
 */
using QuaneVel.Dto;

namespace QuaneVel.Http
{
    class ReportsClient
    {
        CommonsClient commonsClient = new CommonsClient();

        public ResponseDTO getLastTransactionsByType(RequestReportsDTO dto)
        {
            return commonsClient.executeProcess<ReportsResponseDTO>("202005", dto);
        }
    }
}
