/*
 * Serves as the result row for the TomaFisica reads and as the POST body for Create. Create sends
 * only CodigoBarra, NumeroPagina, Observacion, Cantidad and Valor. The remaining properties are
 * filled only when a query returns columns with those names.
 */
using System;

namespace WebServicesApiNetCor.Models
{
    public class TomaFisicaMae
    {
        public int NumeroPagina { get; set; }

        public DateTime Fecha { get; set; }
        public string Observacion { get; set; }
        public string Referencia { get; set; }
        public int Cantidad { get; set; }
        public string Usuario { get; set; }
        public int Status { get; set; }
        public string CodigoBarra { get; set; }
        public string Prenda { get; set; }
        public string Id { get; set; }
        public string Text { get; set; }
        public string Nombre { get; set; }

        public bool Valor { get; set; }
    }
}
