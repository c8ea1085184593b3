/*
 * Single count column that SucursalesController reads to decide whether ApiBuscarTest exists.
 */
using System;

namespace WebServicesApiNetCor.Models
{
    public class Generico
    {
        public Int32 Existe { get; set; }
    }
}
