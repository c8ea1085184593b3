/*
 * Row shape for price queries. Dapper fills each property from the SQL column alias with the same
 * name, so a name changed here or in the query stops that value from being filled. TasaRepository
 * fills only TasaDolares.
 */
using System;

namespace WebServicesApiNetCor.Models
{
    public class Articulo
    {

        public String Referencia { get; set; }
        public String Nombre { get; set; }
        public decimal Existencia { get; set; }
        public decimal PrecioDetalEnDolares { get; set; }
        public decimal PrecioMayorEnDolares { get; set; }
        public decimal PrecioDetalConIva { get; set; }
        public decimal PrecioMayorConIva { get; set; }
        public decimal PrecioDetalBase { get; set; }
        public decimal PrecioDetalIva { get; set; }
        public decimal PrecioMayorBase { get; set; }
        public decimal PrecioMayorIva { get; set; }
        public decimal PrecioAfiliado { get; set; }

        public decimal PrecioPromocionBase { get; set; }

        public decimal PrecioPromocionIva { get; set; }

        public decimal PrecioPromocionConIva { get; set; }

        /// <summary>
        /// 1 when the promotion is flagged and today falls in its date range, otherwise 0.
        /// </summary>
        public int PromocionActiva { get; set; }

        /// <summary>
        /// In percentage points, for example 20 for a 20% discount; 0 when no promotion is active.
        /// </summary>
        public decimal PorcentajeDescuento { get; set; }

        public decimal TasaDolares { get; set; }

        public decimal TasaImpuesto { get; set; }

    }
}
