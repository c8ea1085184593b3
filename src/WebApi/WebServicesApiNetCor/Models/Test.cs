/*
 * Row shape for the ApiBuscarTest procedure, keeping only its Nombre column.
 */
namespace WebServicesApiNetCor.Models
{
    public class Test
    {
        public string Nombre { get; set; }
    }
}
