/*
 * Drives CarriersClient and the balance call against a freshly started broker in one test,
 * capturing console output around the chain so it can be searched afterwards.
 */
using System;
using System.IO;
using System.Linq;
using QuaneVel.Dto;
using QuaneVel.Http;
using Xunit;

namespace QuaneVel.Tests
{
    public class LoadChainTests : BrokerTest
    {
        /// <summary>
        /// MainWindow's load chain: recharge carriers, assistance products, balance and package
        /// providers, each request as MainWindow fills it. The log, where the program sends its
        /// console, never holds the key of the key exchange.
        /// </summary>
        [Fact]
        public void MainWindowLoadChainAnswersWithTheBrokersData()
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Everything written to the console during the chain goes into log. The finally
            // restores the real writer even when an assertion fails, so later tests print
            // normally.
            Console.SetOut(log);
            try
            {
                loadChain();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.DoesNotContain("llaveAES", log.ToString());
        }

        private void loadChain()
        {
            CarriersClient carriersClient = new CarriersClient();

            ResponseDTO carriers = carriersClient.getRechargeProducts(new GetProductsRequestDTO { terminalId = TerminalId, tipo = "1", comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            Assert.Equal(0, carriers.responseCode);
            // Assert.Equal compares the sequences element by element, so the carriers must come
            // back in exactly this order.
            Assert.Equal(new[] { "Claro", "Movistar", "Tigo" }, ((GetProductsResponseDTO)carriers.responseData).products.Select(p => p.productName));

            ResponseDTO assistance = carriersClient.getAssistanceProducts(new GetProductsRequestDTO { terminalId = TerminalId, tipo = "9", comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            Assert.Equal(0, assistance.responseCode);
            ProductoDTO product = ((GetProductsResponseDTO)assistance.responseData).products.Single(p => p.productNumber == "034");
            // valor is compared as text, so an answer of 3000.00 would fail here.
            Assert.Equal("3000", product.valor);

            // No sale has run yet, so balance returns the terminal's starting saldo, parsed with
            // the invariant culture.
            Assert.Equal(250000m, balance());

            ResponseDTO providers = carriersClient.getPackageProducts(new GetPackageProductsRequestDTO { terminalId = TerminalId, tipoProducto = "8", comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            Assert.Equal(0, providers.responseCode);
            // Provider ids are compared as strings and in order.
            Assert.Equal(new[] { "3", "12" }, ((GetPackageProductsResponseDTO)providers.responseData).products.Select(p => p.id));
        }
    }
}
