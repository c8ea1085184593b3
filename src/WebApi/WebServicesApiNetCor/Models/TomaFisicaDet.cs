/*
 * Row shape shared by the detail and total procedures in TomaFisicaDetalleRepository, filled by
 * column name.
 */
namespace WebServicesApiNetCor.Models
{
    public class TomaFisicaDet
    {
        public int NumeroPagina { get; set; }
        public string Nombre { get; set; }
        public int Item { get; set; }
        public string CodigoBarra { get; set; }

        public int Cantidad { get; set; }
    }
}
