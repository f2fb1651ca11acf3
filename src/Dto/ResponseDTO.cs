/*
 * Envelope returned by every client call. The tests check that responseCode is 0 and then cast
 * responseData to the type the call asked for.
 */
namespace QuaneVel.Dto
{
    public class ResponseDTO
    {
        public int responseCode { get; set; }
        public string responseMessage { get; set; }
        public object responseData { get; set; }
    }
}
