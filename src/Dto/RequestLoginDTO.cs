/*
 * Login request: terminal, clave, hid and ip, all strings.
 */
namespace QuaneVel.Dto
{
    public class RequestLoginDTO
    {
        public string terminal { get; set; }
        public string clave { get; set; }
        public string hid { get; set; }
        public string ip { get; set; }
    }
}
