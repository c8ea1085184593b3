using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using WebServicesApiNetCor.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebServicesApiNetCor.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one Servicio for this class, hand it to each test and
    /// dispose it after the last test.
    /// </summary>
    public class PruebasServicio : IClassFixture<Servicio>
    {
        readonly Servicio servicio;

        public PruebasServicio(Servicio servicio)
        {
            this.servicio = servicio;
        }

        [Fact]
        public async Task Arranque_DocumentaLosControladoresYRegistraElInicio()
        {
            string swagger = await servicio.Http.GetStringAsync("/swagger/v1/swagger.json");
            foreach (string ruta in new[] { "/api/Articulo/{codigoBarra}", "/api/Tasa", "/api/Sucursales", "/api/Valores", "/api/TomaFisica", "/api/TomaFisica/byParameters", "/api/TomaFisicaDet/byParameters" })
                Assert.Contains("\"" + ruta + "\"", swagger);
            Assert.Contains("swagger-ui", await servicio.Http.GetStringAsync("/"));
            // Servicio deleted this log before starting the program, so these lines come from this
            // run's startup.
            string log = Servicio.Leer(Servicio.Log);
            Assert.Contains("EJECUTANDOSE", log);
            Assert.Contains("APP: WebServicesApiNetCor", log);

            // Base.LogTest despues de que Startup configura log4net con log4net.config
            Directory.SetCurrentDirectory(Path.Combine(Servicio.Raiz, "src"));
            // The test expects log4net, configured by the Startup built below from the current
            // directory, to write this file under the test's own output folder, apart from
            // Servicio.Log. The file is deleted first so lines from earlier runs cannot satisfy
            // the assertions.
            string logPruebas = Path.Combine(System.AppContext.BaseDirectory, "logs", "ServicioPrecios.log");
            if (File.Exists(logPruebas))
                File.Delete(logPruebas);
            new Startup(new ConfigurationBuilder().Build());
            Base.LogTest();
            log = Servicio.Leer(logPruebas);
            Assert.Contains("INFO  WebServicesApiNetCor.Base - Info test", log);
            Assert.Contains("WARN  WebServicesApiNetCor.Base - Warn test", log);
            Assert.Contains("ERROR WebServicesApiNetCor.Base - Error test", log);
        }

        [Fact]
        public async Task Articulo_CalculaPreciosConImpuestoEnDolaresYPromocionDeHoy()
        {
            Articulo harina = (await servicio.Http.GetFromJsonAsync<List<Articulo>>("/api/Articulo/7591")).Single();
            // These figures match the seed rows with the 16% tax and rate 50. For example, 100
            // becomes 116 with 16 tax and 2.32 dollars, and 80 becomes 92.8 and 1.856. Likewise 90
            // gives 104.4, and 75 gives 87 with 12 tax, a 25% cut from 100. The promotion is
            // active because its seeded span covers today.
            Assert.Equal(("HARINA", 116m, 16m, 2.32m, 92.8m, 1.856m), (harina.Nombre, harina.PrecioDetalConIva, harina.PrecioDetalIva, harina.PrecioDetalEnDolares, harina.PrecioMayorConIva, harina.PrecioMayorEnDolares));
            Assert.Equal((104.4m, 87m, 12m, 1, 25m, 50m, 16m), (harina.PrecioAfiliado, harina.PrecioPromocionConIva, harina.PrecioPromocionIva, harina.PromocionActiva, harina.PorcentajeDescuento, harina.TasaDolares, harina.TasaImpuesto));

            Articulo arroz = (await servicio.Http.GetFromJsonAsync<List<Articulo>>("/api/Articulo/7592")).Single();
            // ARROZ uses tax code 2 (0%), so 50 stays 50 and is 1 dollar at rate 50. Its promotion
            // span ended long ago, so it is inactive with no discount.
            Assert.Equal((50m, 0m, 1m, 0, 0m, 0m), (arroz.PrecioDetalConIva, arroz.PrecioDetalIva, arroz.PrecioDetalEnDolares, arroz.PromocionActiva, arroz.PorcentajeDescuento, arroz.TasaImpuesto));

            // An unknown barcode gives an empty list, not an error status.
            Assert.Empty(await servicio.Http.GetFromJsonAsync<List<Articulo>>("/api/Articulo/0000"));
        }

        [Fact]
        public async Task Tasa_DaLaMasReciente()
        {
            // Of the two seeded rates, 50 carries the later date.
            Assert.Equal(50m, (await servicio.Http.GetFromJsonAsync<List<Articulo>>("/api/Tasa")).Single().TasaDolares);
        }

        [Fact]
        public async Task SucursalesYValores_ListanSusFilas()
        {
            Assert.Equal(new[] { "CENTRO", "ESTE" }, (await servicio.Http.GetFromJsonAsync<List<Test>>("/api/Sucursales")).Select(s => s.Nombre));
            Assert.Equal(new[] { "01 CONTADO", "02 CREDITO" }, (await servicio.Http.GetFromJsonAsync<List<Valores>>("/api/Valores")).Select(v => v.IdTabla + " " + v.Descripcion));
        }

        [Fact]
        public async Task TomaFisica_RegistraConteosYLosConsulta()
        {
            async Task<int> Contar(string codigoBarra, int cantidad, bool valor) => await (await servicio.Http.PostAsJsonAsync("/api/TomaFisica",
                new TomaFisicaMae { NumeroPagina = 1, Observacion = "PASILLO 1", CodigoBarra = codigoBarra, Cantidad = cantidad, Valor = valor })).Content.ReadFromJsonAsync<int>();
            // Filas afectadas: pagina nueva + linea, linea, linea, dos lineas borradas + linea
            Assert.Equal(new[] { 2, 1, 1, 3 }, new[] { await Contar("7591", 2, false), await Contar("7591", 3, false), await Contar("7592", 1, false), await Contar("7591", 4, true) });

            // All four posts used page 1, so exactly one page comes back.
            TomaFisicaMae pagina = (await servicio.Http.GetFromJsonAsync<List<TomaFisicaMae>>("/api/TomaFisica")).Single();
            Assert.Equal((1, "PASILLO 1"), (pagina.NumeroPagina, pagina.Observacion));
            TomaFisicaMae articulo = (await servicio.Http.GetFromJsonAsync<List<TomaFisicaMae>>("/api/TomaFisica/byParameters?numeroPagina=1&codigoBarra=7591")).Single();
            // The Valor=true post replaced the two earlier HARINA lines (2 and 3), so the page
            // shows 4, not 9.
            Assert.Equal(("REF1", "HARINA", 4), (articulo.Referencia, articulo.Nombre, articulo.Cantidad));
            Assert.Empty(await servicio.Http.GetFromJsonAsync<List<TomaFisicaMae>>("/api/TomaFisica/byParameters?numeroPagina=1&codigoBarra=0000"));

            var lineas = await servicio.Http.GetFromJsonAsync<List<TomaFisicaDet>>("/api/TomaFisicaDet/byParameters?numeroPagina=1&tipo=DETALLE");
            // Items 3 and 4 keep their insertion numbers; items 1 and 2 were the HARINA lines that
            // were deleted.
            Assert.Equal(new[] { "3 7592 ARROZ 1", "4 7591 HARINA 4" }, lineas.Select(l => l.Item + " " + l.CodigoBarra + " " + l.Nombre + " " + l.Cantidad));
            var totales = await servicio.Http.GetFromJsonAsync<List<TomaFisicaDet>>("/api/TomaFisicaDet/byParameters?numeroPagina=1&tipo=TOTAL");
            // TOTAL gives one line per article, with HARINA ahead of ARROZ, unlike the DETALLE
            // order above.
            Assert.Equal(new[] { "7591 HARINA 4", "7592 ARROZ 1" }, totales.Select(l => l.CodigoBarra + " " + l.Nombre + " " + l.Cantidad));
        }
    }

    public class PruebasSinEstructura
    {
        [Fact]
        public async Task SinScript_RespondeSinContenidoYRegistraElError()
        {
            using (var servicio = new Servicio(false))
            {
                Assert.Equal(HttpStatusCode.NoContent, (await servicio.Http.GetAsync("/api/Sucursales")).StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, (await servicio.Http.GetAsync("/api/Valores")).StatusCode);
                var respuesta = await servicio.Http.PostAsJsonAsync("/api/TomaFisica", new TomaFisicaMae { NumeroPagina = 1, CodigoBarra = "7591", Cantidad = 1 });
                Assert.Equal(-1, await respuesta.Content.ReadFromJsonAsync<int>());
                string log = Servicio.Leer(Servicio.Log);
                Assert.Contains("DEBE CREAR ESTRUCTURA EN BASE DE DATOS (API).", log);
                Assert.Contains("Could not find stored procedure 'ApiBuscarValores'.", log);
            }
        }
    }
}
