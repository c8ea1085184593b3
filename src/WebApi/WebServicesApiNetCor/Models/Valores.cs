/*
 * Row shape for the ApiBuscarValores procedure: an IdTabla key and its Descripcion.
 */
using System;

namespace WebServicesApiNetCor.Models
{
    public class Valores
    {
        public String IdTabla { get; set; }

        public String Descripcion { get; set; }
    }
}
