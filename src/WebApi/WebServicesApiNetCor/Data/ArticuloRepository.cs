/*
 * Looks up inventory items by barcode and computes all their prices in one SQL statement. It
 * returns retail, wholesale, affiliate and promotion prices with tax, along with their base and
 * tax parts. It also gives dollar prices using the newest TASA_CAMBIO rate, and whether a
 * promotion is active today with its discount. Each call opens a new SqlConnection; errors are
 * logged and yield null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using log4net;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor.Data
{
    public class ArticuloRepository
    {
        private string connectionString;

        public ArticuloRepository()
        {
            connectionString = WebServicesApiNetCor.Util.Modulo.connectionString;
        }

        public IDbConnection Connection
        {
            get
            {

                return new SqlConnection(connectionString);
            }
        }

        public async Task<IEnumerable<WebServicesApiNetCor.Models.Articulo>> Get(string CodigoBarra)
        {

            using (IDbConnection dbConnection = Connection)
            {
                // Relies on Startup.repository, which Startup creates before requests are served.
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                try
                {

                    // Tax is price times PorcentajeImpuesto / 100, so PrecioDetal 100 at 16 gives
                    // PrecioDetalConIva 116, and with a newest rate of 40 PrecioDetalEnDolares is
                    // 2.9. A promotion counts as active when Promocion = 1 and today, formatted
                    // with style 103, lies between FechaInicial and FechaFinal.
                    // PorcentajeDescuento is then (1 - ROUND(PrecioPromocion / PrecioDetal, 2)) *
                    // 100, so 80 against 100 gives 20. The INNER JOIN leaves out items whose
                    // TipoImpuesto has no IMPUESTOS row.
                    string selectQuery = String.Format(@"SELECT I.Referencia,I.Nombre,I.Existencia, ROUND(I.PrecioDetal + (I.PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioDetalEnDolares,ROUND(I.PrecioMayor + (I.PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioMayorEnDolares,ROUND(I.PrecioDetal + (I.PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) AS PrecioDetalConIva, ROUND(I.PrecioMayor + (I.PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) AS PrecioMayorConIva,ROUND(I.PrecioDetal, 2) AS PrecioDetalBase, ROUND((I.PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) AS PrecioDetalIva,ROUND(I.PrecioMayor, 2) AS PrecioMayorBase, ROUND((I.PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) AS PrecioMayorIva,ROUND(I.PrecioAfiliado + (PrecioAfiliado * IMP.PorcentajeImpuesto / 100), 2) AS PrecioAfiliado, ROUND(I.PrecioPromocion, 2) AS PrecioPromocionBase, ROUND(I.PrecioPromocion + (PrecioPromocion * IMP.PorcentajeImpuesto / 100), 2) AS PrecioPromocionConIva,ROUND((I.PrecioPromocion * IMP.PorcentajeImpuesto / 100), 2) AS PrecioPromocionIva,CASE WHEN(Promocion = 1) AND(CONVERT(VARCHAR(10), GETDATE(), 103) BETWEEN FechaInicial AND FechaFinal) THEN 1 ELSE 0 END AS PromocionActiva, CASE WHEN(Promocion = 1) AND(CONVERT(VARCHAR(10), GETDATE(), 103) BETWEEN FechaInicial AND FechaFinal) THEN(1 - ROUND((PrecioPromocion / PrecioDetal), 2)) * 100 ELSE 0 END AS PorcentajeDescuento , (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS TasaDolares ,IMP.PorcentajeImpuesto AS TasaImpuesto FROM INVENTARIO I INNER JOIN IMPUESTOS IMP ON IMP.Codigo = I.TipoImpuesto  WHERE CodigoBarra = @CodigoBarra");

                    
                    dbConnection.Open();

                    // The anonymous object supplies @CodigoBarra. An unknown barcode gives an
                    // empty sequence, not null.
                    return dbConnection.Query<WebServicesApiNetCor.Models.Articulo>(selectQuery, new { CodigoBarra });
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return null;
                }
            }

        }

    }
}
