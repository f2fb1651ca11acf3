/*
 * Package sale tests. promotedPackage walks the provider, category and package lists for
 * tipoProducto 8. It takes the first entry at each level, then the first package with an active
 * promotion. buy sends that package's valor in hundredths with a sale clave. Outcomes are checked
 * against balance() and the newest type 8 row from lastTransaction, and both tests expect the
 * balance to start at 250000.
 */
using System.Linq;
using QuaneVel.Dto;
using QuaneVel.Http;
using Xunit;

namespace QuaneVel.Tests
{
    public class PackageTests : BrokerTest
    {
        private readonly PackageClient packageClient = new PackageClient();

        /// <summary>
        /// The request as MainWindow.rechargeButtonPackage_Click builds it from the package chosen.
        /// </summary>
        private PackageResponseDTO buy(PaqueteDTO package, string claveVenta)
        {
            // The dotted valor becomes hundredths: "12.500" loses its dot to become "12500", then
            // "00" is appended, giving "1250000". The package id is trimmed before it is sent as
            // productNumber.
            PackageRequestDTO request = new PackageRequestDTO { terminalId = TerminalId, amount = package.valor.Replace(".", "") + "00", msisdn = "3001234567", password = claveVenta, productNumber = package.id.Trim(), comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId };
            ResponseDTO response = packageClient.makePackage(request);
            Assert.Equal(0, response.responseCode);
            return (PackageResponseDTO)response.responseData;
        }

        private PaqueteDTO promotedPackage()
        {
            ResponseDTO providers = new CarriersClient().getPackageProducts(new GetPackageProductsRequestDTO { terminalId = TerminalId, tipoProducto = "8", comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            string proveedorId = ((GetPackageProductsResponseDTO)providers.responseData).products[0].id;

            ResponseDTO categories = packageClient.getPackageCategories(new GetPackageCategoriesRequestDTO { terminalId = TerminalId, proveedorId = proveedorId, comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            Assert.Equal(0, categories.responseCode);
            string categoriaId = ((GetPackageCategoriesResponseDTO)categories.responseData).categorias[0].id;

            ResponseDTO packages = packageClient.getPackages(new GetPackageRequestDTO { terminalId = TerminalId, tipoProducto = "8", categoriaId = categoriaId, comercioId = ComercioId, puntoDeVentaId = PuntoDeVentaId });
            Assert.Equal(0, packages.responseCode);
            // promocionactiva is trimmed before it is compared with "1". First throws
            // InvalidOperationException if no package in the category has an active promotion.
            return ((GetPackageResponseDTO)packages.responseData).paquetes.First(p => p.promocionactiva.Trim().Equals("1"));
        }

        [Fact]
        public void PackageFromProviderAndCategoryIsBoughtAtItsValor()
        {
            PaqueteDTO package = promotedPackage();
            Assert.Equal("12.500", package.valor);
            Assert.Equal("2 X 1", package.cantidadpromo + " X " + package.obsequiospromo);

            PackageResponseDTO bought = buy(package, ClaveVenta);

            Assert.True(bought.state);
            // The starting 250000 minus the package's 12500 valor.
            Assert.Equal(237500m, balance());
            ReporteDTO row = lastTransaction("8");
            Assert.Equal(bought.transactionID, row.transactionID);
            Assert.Equal("1", row.estado);
        }

        [Fact]
        public void PackageWithWrongClaveIsRefused()
        {
            PackageResponseDTO refused = buy(promotedPackage(), "0000");

            Assert.False(refused.state);
            Assert.Equal("Clave de venta incorrecta", refused.message);
            // The refused sale is still recorded, with estado "0", and the balance is left
            // unchanged.
            Assert.Equal("0", lastTransaction("8").estado);
            Assert.Equal(250000m, balance());
        }
    }
}
