/*
 * Recharge and assistance sale tests. A helper sends a typed amount for product "002" to a fixed
 * msisdn and returns the typed response. Each test checks the sale's state and message against
 * balance() and the newest type 1 row from lastTransaction. Every test's arithmetic assumes a
 * starting balance of 250000.
 */
using QuaneVel.Dto;
using QuaneVel.Http;
using Xunit;

namespace QuaneVel.Tests
{
    public class RechargeTests : BrokerTest
    {
        /// <summary>
        /// The request as MainWindow.rechargeButton_Click builds it: the amount typed, in
        /// hundredths.
        /// </summary>
        private RechargeResponseDTO recharge(string typed, string claveVenta)
        {
            RechargeRequestDTO request = new RechargeRequestDTO { password = claveVenta, productNumber = "002", msisdn = "3104567890", terminalId = Terminal, puntoDeVentaId = PuntoDeVentaId, comercioId = ComercioId };
            // Dots are dropped as thousands separators and "00" is appended. So "5.000" gives
            // "500000" and "300.000" gives "30000000", while "5000" without a dot gives the same
            // "500000".
            request.amount = typed.Replace(".", "") + "00";
            ResponseDTO response = new RechargeClient().makeRecharge(request);
            // Refusals also return responseCode 0, and only state and message mark them.
            Assert.Equal(0, response.responseCode);
            return (RechargeResponseDTO)response.responseData;
        }

        [Fact]
        public void RechargeLowersTheBalanceAndLeadsTheLastTransactions()
        {
            RechargeResponseDTO done = recharge("5.000", ClaveVenta);

            Assert.True(done.state);
            Assert.Equal(245000m, balance());
            ReporteDTO row = lastTransaction("1");
            Assert.Equal(done.transactionID, row.transactionID);
            Assert.Equal("1", row.estado);
            Assert.Equal("3104567890", row.msisdn);
        }

        [Fact]
        public void WrongClaveAndAmountAboveBalanceAreRefusedAndRecorded()
        {
            RechargeResponseDTO wrongClave = recharge("5000", "1111");
            Assert.False(wrongClave.state);
            Assert.Equal("Clave de venta incorrecta", wrongClave.message);
            Assert.Equal("0", lastTransaction("1").estado);

            // 300000 exceeds the 250000 balance, so this sale fails on funds even with the right
            // clave. Both refusals leave rows with estado "0" and no change to the balance.
            RechargeResponseDTO tooMuch = recharge("300.000", ClaveVenta);
            Assert.False(tooMuch.state);
            Assert.Equal("Saldo insuficiente", tooMuch.message);
            Assert.Equal(tooMuch.transactionID, lastTransaction("1").transactionID);
            Assert.Equal("0", lastTransaction("1").estado);
            Assert.Equal(250000m, balance());
        }

        /// <summary>
        /// The assistance sale that follows a done recharge, with product "034" at its valor.
        /// </summary>
        [Fact]
        public void AssistanceAfterRechargeLowersTheBalanceByItsValor()
        {
            Assert.True(recharge("10000", ClaveVenta).state);

            AssistanceRequestDTO request = new AssistanceRequestDTO { msisdn = "3104567890", comercioId = ComercioId, password = ClaveVenta, productNumber = "034", terminalId = Terminal, puntoDeVentaId = PuntoDeVentaId, amount = "3000" + "00", cedula = "1" };
            ResponseDTO response = new AssistanceClient().makeAssistance(request);

            Assert.Equal(0, response.responseCode);
            AssistanceResponseDTO assistance = (AssistanceResponseDTO)response.responseData;
            Assert.True(assistance.state);
            // 250000 minus the 10000 recharge gives 240000. Subtracting the 3000 assistance valor,
            // sent as "300000" hundredths, leaves 237000.
            Assert.Equal(237000m, balance());
        }
    }
}
