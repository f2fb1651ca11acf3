/*
 * Base for tests that reach a BrokerServer over HTTP through the client classes. xUnit builds a
 * new instance for each test, so every test gets a broker that has just reloaded broker.json, and
 * Dispose closes its listener afterwards.
 */
using System;
using System.Globalization;
using Broker;
using QuaneVel.Dto;
using QuaneVel.Http;
using QuaneVel.ProductionBrokerServiceReference;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneVel.Tests
{
    /// <summary>
    /// Starts a fresh broker stand-in for each test at the address that App.config names, and
    /// holds the first terminal of its broker.json, as the settings hold it after the login.
    /// </summary>
    public abstract class BrokerTest : IDisposable
    {
        protected const string Terminal = "100234";
        protected const string Clave = "clave2024";
        protected const string ClaveVenta = "4321";
        protected const string TerminalId = "5012";
        protected const string ComercioId = "3105";
        protected const string PuntoDeVentaId = "4410";

        protected readonly BrokerServer broker = new BrokerServer();
        /// <summary>
        /// Resolving "." against the endpoint URI drops the last path segment and keeps the
        /// trailing slash that HttpListener prefixes require, so a path ending /ws/BWService
        /// becomes one ending /ws/.
        /// </summary>
        protected readonly string prefix = new Uri(new BWServiceClient().Endpoint.Address.Uri, ".").ToString();

        protected BrokerTest()
        {
            broker.Start(prefix);
        }

        public void Dispose()
        {
            broker.Stop();
        }

        protected decimal balance()
        {
            RequestGetBalanceDTO request = new RequestGetBalanceDTO { terminalId = TerminalId, comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId };
            ResponseDTO response = new CommonsClient().getBalance(request);
            Assert.Equal(0, response.responseCode);
            return Convert.ToDecimal(((ResponseGetBalanceDTO)response.responseData).cupoDisponibleCashIn, CultureInfo.InvariantCulture);
        }

        protected ReporteDTO lastTransaction(string tipo)
        {
            ResponseDTO response = new ReportsClient().getLastTransactionsByType(new RequestReportsDTO { terminalId = TerminalId, productNumber = tipo });
            Assert.Equal(0, response.responseCode);
            // reportes[0] is the newest row, because BrokerServer lists the newest first. An empty
            // list throws here and fails the test.
            return ((ReportsResponseDTO)response.responseData).reportes[0];
        }
    }
}
