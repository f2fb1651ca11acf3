/*
 * Login answer: state and message, then the profile of the terminal that logged in. Every field
 * but state is a string, even puerto and diferencia, so arithmetic needs parsing first.
 * puntodeventaId is all lowercase here, unlike puntoDeVentaId in the request DTOs, so copying it
 * across needs explicit mapping.
 */
namespace QuaneVel.Dto
{
    public class ResponseLoginDTO
    {
        public bool state { get; set; }
        public string message { get; set; }
        public string oficinaPropia { get; set; }
        public string apellidos { get; set; }
        public string ciudad { get; set; }
        public string comercioId { get; set; }
        public string diferencia { get; set; }
        public string documento { get; set; }
        public string estado { get; set; }
        public string idHuella { get; set; }
        public string idUsuario { get; set; }
        public string inpeId { get; set; }
        public string ip { get; set; }
        public string nombres { get; set; }
        public string puerto { get; set; }
        public string puntodeventaId { get; set; }
        public string terminalId { get; set; }
        public string usuaCuenta { get; set; }
        public string trace { get; set; }
    }
}
