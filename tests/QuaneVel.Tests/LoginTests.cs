/*
 * Login tests against the running broker. A helper sends the terminal's clave, the machine
 * fingerprint and the public IP through CommonsClient, and the tests decode the profile from
 * responseData. A right clave and a wrong one both return responseCode 0, so acceptance is read
 * from the profile's state and message. With the broker stopped, the IP lookup throws and the
 * clients report -1 instead of throwing.
 */
using System.Net;
using System.Web.Script.Serialization;
using QuaneVel.Dto;
using QuaneVel.Http;
using QuaneVel.Security;
using QuaneVel.Util;
using Xunit;

namespace QuaneVel.Tests
{
    public class LoginTests : BrokerTest
    {
        /// <summary>
        /// The request as LoginCard.buttonAceptar_Click builds it.
        /// </summary>
        private ResponseDTO login(string clave)
        {
            // getPublicIp runs while the request is built, so this helper throws a WebException
            // whenever the broker is down. The last test therefore builds its request without hid
            // or ip.
            RequestLoginDTO request = new RequestLoginDTO { terminal = Terminal, clave = clave, hid = FingerPrint.Value(), ip = HttpUtils.getPublicIp() };
            return new CommonsClient().login(request);
        }

        [Fact]
        public void LoginGivesTheTerminalsProfile()
        {
            ResponseDTO response = login(Clave);

            Assert.Equal(0, response.responseCode);
            // Here responseData holds the profile as JSON text, which is parsed via ToString. The
            // sale clients in the other tests instead cast responseData straight to a DTO.
            ResponseLoginDTO profile = new JavaScriptSerializer().Deserialize<ResponseLoginDTO>(response.responseData.ToString());
            Assert.True(profile.state);
            Assert.Equal("Luz Marina", profile.nombres);
            Assert.Equal(TerminalId, profile.terminalId);
            Assert.Equal("lmrojas", profile.usuaCuenta);
            Assert.Equal(ComercioId, profile.comercioId);
            Assert.Equal(PuntoDeVentaId, profile.puntodeventaId);
            Assert.Equal(HttpUtils.getPublicIp(), profile.ip);
        }

        [Fact]
        public void WrongClaveIsRefusedWithTheBrokersMessage()
        {
            ResponseDTO response = login("clave9999");

            // A refused clave still counts as a successful call, so only state and message show
            // the refusal.
            Assert.Equal(0, response.responseCode);
            ResponseLoginDTO profile = new JavaScriptSerializer().Deserialize<ResponseLoginDTO>(response.responseData.ToString());
            Assert.False(profile.state);
            Assert.Equal("Contraseña incorrecta", profile.message);
        }

        [Fact]
        public void WithoutTheBrokerEveryCallFailsWithoutKeyExchange()
        {
            broker.Stop();

            Assert.ThrowsAny<WebException>(() => HttpUtils.getPublicIp());
            ResponseDTO response = new CommonsClient().login(new RequestLoginDTO { terminal = Terminal, clave = Clave });
            Assert.Equal(-1, response.responseCode);
            Assert.Equal("Error No Dynamic Key Exchange", response.responseMessage);
            ResponseDTO recharge = new RechargeClient().makeRecharge(new RechargeRequestDTO { terminalId = Terminal, amount = "100000" });
            Assert.Equal(-1, recharge.responseCode);
            Assert.Equal("Error No Dynamic Key Exchange", recharge.responseMessage);
        }
    }
}
