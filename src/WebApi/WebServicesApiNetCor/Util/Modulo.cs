/*
 * Process-wide connection string, assigned from configuration in Program.Main and copied by each
 * repository constructor.
 */
namespace WebServicesApiNetCor.Util
{
    public static class Modulo
    {
        public static string connectionString = "";
    }
}
