using System.Runtime.InteropServices;

namespace WebServicesApiNetCor
{
    public partial class Program
    {
        // Muestra (1) u oculta (0) la ventana de consola segun configuracion.txt; solo existe en Windows
        private static void VsConsoleWindow(int mostrar)
        {
            // On other systems nothing is called, so the setting is ignored there.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                ShowWindow(GetConsoleWindow(), mostrar);
            }
        }
    }
}
